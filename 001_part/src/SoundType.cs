/// <summary>
/// The game's sound effects; AudioController holds one clip for each, in this order.
/// </summary>
public enum SoundType
{
    ButtonClick,
    TreasureOpen,
    HexDrag,
    HintUse,
    LevelCompleted,
    PastBoss,
    NewTreasure
}
