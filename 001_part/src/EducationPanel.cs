using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial over the game view. A level's data marks its tutorial by flagging start cells as
/// educationFake: those hexes only close the tutorial when tapped, and become normal hexes once it
/// is closed.
/// </summary>
public class EducationPanel : MonoBehaviour
{
    public Text messageText;

    public void CheckAndShow(string levelTitle)
    {
        bool marked = Singleton<GameView>.inst.currentLevelInfo.startCellsInfo.Exists(cell => cell != null && cell.educationFake);
        gameObject.SetActive(marked);
        if (marked)
        {
            messageText.font = Singleton<ApplicationController>.inst.ActualFont;
            messageText.text = Localization.GetText("game_tutorial");
            Singleton<AnalyticsController>.inst.RegisterPopupView("Education." + levelTitle);
        }
    }

    public void Close()
    {
        foreach (CellInfo cell in Singleton<GameView>.inst.currentLevelInfo.startCellsInfo)
        {
            if (cell != null)
            {
                cell.educationFake = false;
            }
        }
        gameObject.SetActive(false);
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void Back()
    {
        Close();
    }
}
