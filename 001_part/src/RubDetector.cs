using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On the treasure info popup of the treasure that launches the circle mini-game: rubbing the
/// treasure back and forth opens the circle.
/// </summary>
public class RubDetector : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    /// <summary>
    /// How many times the drag must turn back before the rub counts.
    /// </summary>
    public int rubTurns = 4;

    private float lastDeltaX;
    private int turns;

    public void OnBeginDrag(PointerEventData eventData)
    {
        lastDeltaX = 0;
        turns = 0;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.delta.x * lastDeltaX < 0)
        {
            turns++;
        }
        if (eventData.delta.x != 0)
        {
            lastDeltaX = eventData.delta.x;
        }
        if (turns >= rubTurns)
        {
            turns = 0;
            Singleton<TreasuryView>.inst.OpenCircle();
        }
    }
}
