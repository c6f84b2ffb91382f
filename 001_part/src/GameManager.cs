/// <summary>
/// Holds the circle mini-game's current run.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public static GameManager Instance
    {
        get { return inst; }
    }

    public Level Level { get; private set; }

    public void StartLevel()
    {
        Level = new Level();
    }
}
