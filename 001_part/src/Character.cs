/// <summary>
/// The player's piece in a circle mini-game run, with the run's score.
/// </summary>
public class Character
{
    public int Score;
}
