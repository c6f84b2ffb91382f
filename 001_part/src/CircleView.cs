using UnityEngine;

/// <summary>
/// The circle mini-game, opened from the treasury over its hidden view. Each opening starts a new
/// run; leaving stores the run's score through PostGame and shows the treasury again.
/// </summary>
public class CircleView : Singleton<CircleView>, IPopup
{
    public PostGame postGame;

    public void Show()
    {
        GameManager.Instance.StartLevel();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void Back()
    {
        postGame.Init();
        PlayerPrefs.SetInt("circle_firststart", 0);
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<TreasuryView>.inst.circleContainer.SetActive(false);
        Singleton<TreasuryView>.inst.gameObject.SetActive(true);
    }
}
