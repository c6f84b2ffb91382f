/// <summary>
/// One run of the circle mini-game.
/// </summary>
public class Level
{
    public readonly Character Character = new Character();
}
