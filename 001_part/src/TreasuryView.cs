/*
 * Shows the treasure collection, where each tint image covers one treasure and is hidden once that
 * treasure is unlocked. Clicking a treasure opens its info popup if it is unlocked, and otherwise
 * shows a localized message saying how to get it. The view can also open the circle view in its
 * place and share a screenshot. Back closes the circle view first when it is active, and otherwise
 * leaves through the view manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TreasuryView : Singleton<TreasuryView>, IView
{
	public GameObject imagesContainer;

	public Image[] treasureImageTints;

	public Text treasuryHeader;

	public Button shareButton;

	public GameObject circleContainer;

	private void Awake()
	{
		treasuryHeader.font = Singleton<ApplicationController>.inst.ActualFont;
		treasuryHeader.text = Singleton<Localization>.inst["treasury_treasury"];
		shareButton.gameObject.SetActive(BuildConfigurator.Instance.Social.SharingEnabled);
	}

	private void Start()
	{
		// Aspect ratio of the screen: 1080x1920 gives 0.5625 and leaves the scale alone, while
		// 1536x2048 gives 0.75, which becomes the x and y scale.
		float num = (float)Screen.width / (float)Screen.height;
		if (num > 0.7f)
		{
			imagesContainer.transform.localScale = new Vector3(num, num, 1f);
		}
		RefillImages();
	}

	public void RefillImages()
	{
		for (int i = 0; i < treasureImageTints.Length; i++)
		{
			// Index i maps to id "tr" + (i + 1), so element 0 covers tr1, and a tint stays visible
			// while its treasure is locked.
			treasureImageTints[i].gameObject.SetActive(!Singleton<TreasuryController>.inst.FindTreasureById("tr" + (i + 1)).Unlocked);
		}
	}

	public void ClickTreasure(string treasureId)
	{
		Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
		Treasure treasure = Singleton<TreasuryController>.inst.FindTreasureById(treasureId);
		if (treasure.Unlocked)
		{
			Singleton<TreasureInfoPopup>.inst.Popup(Singleton<TreasuryController>.inst.FindTreasureById(treasureId));
			return;
		}
		string text = Singleton<Localization>.inst["treasure_howGet"];
		if (string.IsNullOrEmpty(treasure.levelTitle))
		{
			// string.Replace fills every "%s" in the template without rescanning the inserted
			// text, so the tr16 and tr17 replacements below only take effect if the per-treasure
			// text brings its own "%s".
			text = text.Replace("%s", Singleton<Localization>.inst["treasure_howGet_" + treasure.treasuryId]);
			if (treasureId == "tr16")
			{
				text = text.Replace("%s", Singleton<BuildTypeSettings>.inst.VideoTreasureCount.ToString());
			}
			else if (treasureId == "tr17")
			{
				text = text.Replace("%s", Singleton<BuildTypeSettings>.inst.CircleTreasureScores.ToString());
			}
		}
		else
		{
			text = text.Replace("%s", Singleton<Localization>.inst["treasure_howGet_level"].Replace("%s", GetLevelNameAndNumber(treasure.levelTitle)));
		}
		Singleton<PopUp>.inst.PopupInfo(text, null, null);
	}

	private string GetLevelNameAndNumber(string levelTitle)
	{
		// Expects "pack-level", so "3-12" becomes "12 (" plus the name of "pack3" plus ")". A
		// title without "-" makes Substring throw.
		string title = levelTitle.Substring(0, levelTitle.IndexOf("-"));
		string newLevel = levelTitle.Substring(levelTitle.IndexOf("-") + 1);
		return newLevel + " (" + Singleton<LevelSerialization>.inst.GetPackName("pack" + title) + ")";
	}

	public void ToMain()
	{
		Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
		Back();
	}

	public void OpenCircle()
	{
		if (Singleton<TreasureInfoPopup>.inst.isActive())
		{
			Singleton<TreasureInfoPopup>.inst.Back();
		}
		circleContainer.SetActive(true);
		Singleton<ViewManager>.inst.ShowPopup(Singleton<CircleView>.inst);
		Singleton<TreasuryView>.inst.gameObject.SetActive(false);
		Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "CircleStarted", null, true);
		// The key defaults to 1 and is not written here, so this extra event fires until other
		// code stores a different value.
		if (PlayerPrefs.GetInt("circle_firststart", 1) == 1)
		{
			Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "CircleStarted.1", null, true);
		}
	}

	public void Share()
	{
		// The screenshot is taken first because the share popup reads finishedLevelTex right
		// after.
		Singleton<ScreenshotMaker>.inst.MakeTreasuryScreenshot();
		Singleton<SharePopUp>.inst.Popup(ShareHelper.ShareType.Treasury, Singleton<ScreenshotMaker>.inst.finishedLevelTex, null);
	}

	public void Show()
	{
		// tr16 is unlocked before RefillImages so that its tint is already hidden when the view
		// appears.
		if (Singleton<PlayerProgressManager>.inst.IsUnlimitedHints)
		{
			Treasure treasure = Singleton<TreasuryController>.inst.FindTreasureById("tr16");
			if (treasure != null && !treasure.Unlocked)
			{
				treasure.Unlock();
			}
		}
		RefillImages();
		PlayerPrefs.SetInt("treasury_opened", 1);
		base.gameObject.SetActive(true);
		Singleton<AnalyticsController>.inst.RegisterScreenView("Treasury");
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public bool isActive()
	{
		return base.gameObject.activeSelf;
	}

	public void Back()
	{
		if (Singleton<CircleView>.inst.isActive())
		{
			Singleton<CircleView>.inst.Back();
		}
		else
		{
			Singleton<ViewManager>.inst.Back();
		}
	}
}
