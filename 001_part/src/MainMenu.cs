/*
 * Drives the main menu view: Awake shows or hides the social block, VK button and test button from
 * build settings, and Start shrinks the play button on wider screens. Show activates the object
 * and starts three self-repeating LeanTween loops for the shine, the treasury pulse and the title
 * sweep. Hide stops them through LeanTween.cancelAll, which ends every running tween and delayed
 * call, not just this menu's. Button handlers play a sound and pass a view to ViewManager, while
 * the social handlers open an external link and record the visit in analytics.
 */
using System;
using BraviNor;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : Singleton<MainMenu>, IView
{
	public GameObject socialBlockGO;
	public Button vkBtn;
	public Image titleHighlight;
	public Image playBtn;
	public Image treasuryBtn;
	public GameObject testWindowBtn;	
	public Image[] shineImgs;

	private const float SHINE_TIME = 0.3f;
	private const float SCALE_TIME = 0.18f;
	private const float SCALE = 1.04f;
	
	private void Awake()
	{
		socialBlockGO.SetActive(BuildConfigurator.Instance.Social.ShowSocialBlock);
		vkBtn.gameObject.SetActive(BuildConfigurator.Instance.Social.ShowVK);
		testWindowBtn.SetActive(BuildTypeSettings.inst.TestButtonEnabled);
	}

	private void Start()
	{
		// Width over height; e.g. 1080x1920 gives 0.56 and keeps the size, while 1536x2048 gives
		// 0.75 and shrinks the play button to 80%.
		var aspect = (float) Screen.width/Screen.height;
		if (aspect > 0.7f)
		{
			playBtn.rectTransform.sizeDelta *= 0.8f;
		}
	}

	/// <summary>
	/// Snaps the highlight to minus the parent width, sweeps it to plus the width in 0.7 s, hides
	/// it, then reschedules itself after a random 4 to 10 s.
	/// </summary>
	private void TitleHighlightAnimation()
	{
		LeanTween.moveLocalX(titleHighlight.gameObject, -((RectTransform)titleHighlight.rectTransform.parent).rect.width, 0.001f)
			.setOnComplete(() =>
			{
				titleHighlight.enabled = true;
				LeanTween.moveLocalX(titleHighlight.gameObject, ((RectTransform)titleHighlight.rectTransform.parent).rect.width, 0.7f)
					.setOnComplete(() =>
					{
						titleHighlight.enabled = false;
						LeanTween.delayedCall(UnityEngine.Random.value*6 + 4f, TitleHighlightAnimation);
					});
			});
	}

	public void ShowPacks()
	{
		AudioController.inst.PlaySound(SoundType.ButtonClick);
		// The packs view opens only when ShowContinuePopup invokes this callback, not directly
		// from the click.
		PlayerProgressManager.inst.ShowContinuePopup(()=>
		{
			ViewManager.inst.ShowView(PacksMenuView.inst);
		});
	}

	public void ShowSettings() 
	{
		AudioController.inst.PlaySound(SoundType.ButtonClick);
		ViewManager.inst.ShowView (SettingsMenuView.inst);
	}

	public void ShowTreasury()
	{
		AudioController.inst.PlaySound(SoundType.TreasureOpen);
		ViewManager.inst.ShowView (TreasuryView.inst);
	}

	public void ShowTestWindow()
	{
		AudioController.inst.PlaySound(SoundType.TreasureOpen);
		ViewManager.inst.ShowView (TestWindowView.inst);
	}

	public void GoToTwitter ()
	{
        // Uses the app link when the Twitter app is installed, otherwise the web page; the
        // Facebook and VK handlers follow the same pattern.
        var url = BraviNor.PlatformUtils.Common.IsAppInstalled(BraviNor.AppIds.Twitter)
                ? BuildConfigurator.Instance.Social.TwitterAppLink
                : BuildConfigurator.Instance.Social.TwitterPageLink;

        // The flag is raised before OpenURL sends the player out of the app.
        SyncController.inst.BlockNextFullUpdate = true;
		Application.OpenURL (url);
		AnalyticsController.inst.RegisterOpenPublic(ShareHelper.NetworkType.Twitter);
	}

	public void GoToFacebook ()
	{
        var url = BraviNor.PlatformUtils.Common.IsAppInstalled(BraviNor.AppIds.Facebook)
                ? BuildConfigurator.Instance.Social.FacebookAppLink
                : BuildConfigurator.Instance.Social.FacebookPageLink;

        SyncController.inst.BlockNextFullUpdate = true;
        Application.OpenURL (url);
		AnalyticsController.inst.RegisterOpenPublic(ShareHelper.NetworkType.FB);
    }

    public void GoToVk ()
    {
        var url = BraviNor.PlatformUtils.Common.IsAppInstalled(BraviNor.AppIds.VK)
                ? BuildConfigurator.Instance.Social.VKAppLink
                : BuildConfigurator.Instance.Social.VKPageLink;

        SyncController.inst.BlockNextFullUpdate = true;
        Application.OpenURL (url);
		AnalyticsController.inst.RegisterOpenPublic(ShareHelper.NetworkType.VK);
    }

    private void AnimShine()
    {
        // Integer Random.Range excludes the upper bound, so every index of shineImgs can be
        // picked.
        var animated = shineImgs[UnityEngine.Random.Range(0, shineImgs.Length)];
        
        LeanTween.alpha(animated.rectTransform, 1f, SHINE_TIME).setEase(LeanTweenType.easeInCubic);
        LeanTween.delayedCall(SHINE_TIME, () =>
        {
            LeanTween.alpha(animated.rectTransform, 0f, SHINE_TIME).setEase(LeanTweenType.easeInCubic);
        });
        // Restarts every 3 s, independent of the 0.6 s fade, until Hide cancels it.
        LeanTween.delayedCall(3f, AnimShine);
    }

    private void AnimTreasuryBtn()
    {
        AnimTreasuryBtnFrame();
        // The second pulse starts 0.36 s later, once the first has grown and shrunk back; the pair
        // repeats every 5.4 s.
        LeanTween.delayedCall(SCALE_TIME + SCALE_TIME, AnimTreasuryBtnFrame);
        LeanTween.delayedCall(5.4f, AnimTreasuryBtn);
    }

    private void AnimTreasuryBtnFrame()
    {
        // Stretches only vertically to 1.04 over 0.18 s, then returns to 1 over the next 0.18 s.
        LeanTween.scale(treasuryBtn.rectTransform, (Vector3) new Vector2(1f, SCALE), SCALE_TIME);
        LeanTween.delayedCall(SCALE_TIME, () =>
        {
            LeanTween.scale(treasuryBtn.rectTransform, (Vector3) new Vector2(1f, 1f), SCALE_TIME);
        });
    }

    public void Show()
	{
		gameObject.SetActive (true);
        AnimShine();
        LeanTween.delayedCall(2f, AnimTreasuryBtn);
        LeanTween.delayedCall(2f, TitleHighlightAnimation);

		AnalyticsController.inst.RegisterScreenView("Main");
	}

	public void Hide()
	{
        LeanTween.cancelAll();
        // cancelAll can stop the sweep while the highlight is visible, so it is hidden here.
        titleHighlight.enabled = false;
        gameObject.SetActive (false);
	}

	public bool isActive()
	{
		return gameObject.activeSelf;
	}

	public void Back()
	{
		// Back on the main menu quits the application.
		Application.Quit ();
	}
}
