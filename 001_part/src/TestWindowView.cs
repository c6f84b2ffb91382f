/*
 * A test screen whose button handlers open popups directly with fixed arguments: offer pack 1, the
 * boss start popup for the level named "N31", the finish-game popup's test path, and the advanced
 * pack popup in its available and locked forms. Show and Hide toggle this object's active state,
 * and Back returns through the view manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestWindowView : Singleton<TestWindowView>, IView
{
	public Button offerBtn;

	public Button obossBtn;

	public Button packUnavailBtn;

	public Button packAvailBtn;

	public Button gameCompleteBtn;

	private void Awake()
	{
	}

	private void Start()
	{
	}

	public void OpenOfferPopup()
	{
		Singleton<OfferPopup>.inst.TryPopup(InAppController.InAppItem.OfferPack1);
	}

	public void OpenBossPopup()
	{
		Singleton<BossStartPopup>.inst.Popup(Singleton<LevelSerialization>.inst.FindLevelListItemInfoByName("N31"));
	}

	public void OpenFinishGamePopup()
	{
		Singleton<FinishGamePopup>.inst.ShowPopupTest();
	}

	public void OpenPackAvailablePopup()
	{
		Singleton<PackAvaliblePopUp>.inst.Show(Singleton<LevelSerialization>.inst.AdvancedPack);
	}

	public void OpenPackUnavailablePopup()
	{
		Singleton<PackAvaliblePopUp>.inst.ShowLocked(Singleton<LevelSerialization>.inst.AdvancedPack);
	}

	public void ToMainMenu()
	{
		// The click sound plays before Back, so it is heard even as the view changes.
		Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
		Back();
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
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
		Singleton<ViewManager>.inst.Back();
	}
}
