/// <summary>
/// What a player may do with a hex: only move it, turn and move it, or only turn it.
/// </summary>
public enum RotationType
{
    NoRotate,
    RotateAndMove,
    RotateNoMove
}
