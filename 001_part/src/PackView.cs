/*
 * Shows one level pack in the packs menu. FillPack stores the pack, writes its solved/total
 * counter and name, and picks the locked or unlocked sprite. Start then sizes and nudges the
 * background, and ShowPack opens the pack's levels or a lock popup. FillPack must run before
 * Start, which reads pack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

public class PackView : MonoBehaviour
{
	private PackInfo pack;

	public string packId;
	public Text packName;
	public Text counter;
	public Image lineImage;	
	public Image background;
	public Sprite packLocked;
	public Sprite packUnlocked;

    private void Start()
    {
        // Factor that makes the background 1/3.2 of the menu background height; e.g. menu 1600,
        // own 400: 1600/400/3.2 = 1.25, so 400 becomes 500.
        var height = PacksMenuView.inst.background.GetHeight() / background.rectTransform.GetHeight() / 3.2f;
        background.rectTransform.sizeDelta *= height;
        if (pack.packId != LevelSerialization.inst.AdvancedPack.packId)
        {
            if (background.rectTransform.anchoredPosition.y > 0)
            {
                // Packs other than the advanced one move toward y = 0 by height/20/factor^5; with
                // factor 1.25 that divisor is about 3.05.
                background.rectTransform.anchoredPosition -= 
                    new Vector2(0, background.rectTransform.GetHeight()/20f/Mathf.Pow(height, 5));
            }
            else
            {
                background.rectTransform.anchoredPosition +=
                    new Vector2(0, background.rectTransform.GetHeight() / 20f/Mathf.Pow(height,5));
            }
        }
    }

    public void FillPack (PackInfo pi)
	{
		pack = pi;
		var solvedLevels = PlayerProgressManager.inst.LevelsCompletedInPack(pi).Count;
		counter.font = ApplicationController.inst.ActualFont;
		counter.text = string.Format ("{0}/{1}", solvedLevels, pack.levels.Count);
		packName.font = counter.font = ApplicationController.inst.ActualFont;
		// Name and lock state are looked up by the packId field, not by pi.packId.
		packName.text = LevelSerialization.inst.GetPackName(packId);

	    if (LevelSerialization.inst.IsPackLocked(packId))
	    {
            background.sprite = packLocked;

	    }
	    else
	    {
	        background.sprite = packUnlocked;
	    }

    }

    public void ShowPack()
	{
		if (LevelSerialization.inst.IsPackLocked(packId))
		{
		    if (pack.packId == LevelSerialization.inst.AdvancedPack.packId)
		    {
                PackAvaliblePopUp.inst.ShowLocked(pack);
		    }
		    else if (pack.packId == LevelSerialization.inst.MasterPack.packId)
		    {
                MasterPackPopup.inst.TryPopup();
		    }
			return;
		}

        // Rebuilds the levels menu only when it holds no pack or a different one.
        if (LevelsMenuView.inst.currentPack == null || LevelsMenuView.inst.currentPack.packId != pack.packId)
        {
            LevelsMenuView.inst.InitByPack(pack);
        }
        
        AudioController.inst.PlaySound (SoundType.ButtonClick);
		ViewManager.inst.ShowView(LevelsMenuView.inst);
	}
}
