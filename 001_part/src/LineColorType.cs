/// <summary>
/// Colour of a hex edge line. The names other than NoColor double as BoardHex's sprite field names.
/// Transparent matches any colour but another Transparent.
/// </summary>
public enum LineColorType
{
    NoColor,
    Blue,
    Red,
    Green,
    Yellow,
    Orange,
    Purpur,
    Black,
    Transparent
}
