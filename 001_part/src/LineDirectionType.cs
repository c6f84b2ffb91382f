/// <summary>
/// The six sides of a hex in clockwise ring order from Top. The names double as BoardHex's edge
/// Image field names.
/// </summary>
public enum LineDirectionType
{
    Top,
    TopRight,
    BottomRight,
    Bottom,
    BottomLeft,
    TopLeft
}
