/// <summary>
/// One entity placed on the circle mini-game's ring; CircleData lists them.
/// </summary>
public class EntityData
{
}
