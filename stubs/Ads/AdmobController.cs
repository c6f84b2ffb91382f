// Stand-in of the game's AdMob bridge (the AdMob plug-in is not here): a banner that is shown,
// hidden or stopped, and one full-screen ad that is cached (ready a frame later) and used up
// when shown, closing a frame after it opens.
using System;
using UnityEngine;

public class AdmobController : IBannerAdsPovider, IFSAdsProvider
{
    public enum BannerState { Stopped, Shown, Hidden }

    private bool fsLoading, fsReady;

    public BannerState Banner { get; private set; }

    public void ShowBannerAd() { SetBanner(BannerState.Shown); }

    public void HideBannerAd() { if (Banner == BannerState.Shown) SetBanner(BannerState.Hidden); }

    public void StopBannerAd() { SetBanner(BannerState.Stopped); }

    private void SetBanner(BannerState state)
    {
        if (Banner == state) return;
        Banner = state;
        Debug.Log("AdMob: banner " + state);
    }

    public void CacheFSAd(string levelTitle)
    {
        if (fsLoading || fsReady) return;
        fsLoading = true;
        Host.Schedule(0, () => { fsLoading = false; fsReady = true; });
    }

    public bool ShowFSAd(string levelTitle, Action callback)
    {
        if (!fsReady) return false;
        fsReady = false;
        Debug.Log("AdMob: showing a full-screen ad after " + levelTitle);
        Host.Schedule(0, () => callback?.Invoke());
        return true;
    }
}
