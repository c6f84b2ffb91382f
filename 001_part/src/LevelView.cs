/*
 * Drives one level button. Fill stores the level item and its pack, then picks the background from
 * completion, boss flag and pack, and sets the lock overlay and number label. ReFill repeats Fill
 * with the stored values, so Fill must have run first. PlayLevel checks availability again before
 * starting the game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelView : MonoBehaviour
{
    public Text label;

    public Image background;

    public Image levelClosedImage;
    public Image levelBossClosedImage;
    private LevelListItemInfo levelInfo;
    private PackInfo packInfo;

    public Sprite levelAvalibleSprite;
    public Sprite levelCompleatedSprite;
    public Sprite advancedLevelCompletedSprite;
    public Sprite bossLevelCompletedSprite;

    public bool compleated;

    public LevelListItemInfo GetLevelItemInfo()
    {
        return levelInfo;
    }

    public void ReFill()
    {
        Fill(levelInfo, packInfo);
    }

    public void Fill(LevelListItemInfo levelListItemInfo, PackInfo pack)
    {
        label.font = Singleton<ApplicationController>.inst.ActualFont;

        levelInfo = levelListItemInfo; 
        packInfo = pack;


        // A build setting can open every level regardless of progress.
        bool open = Singleton<PlayerProgressManager>.inst.IsLevelAvalible(levelInfo.title, packInfo) || Singleton<BuildTypeSettings>.inst.LevelsUnlocked;

        compleated = Singleton<PlayerProgressManager>.inst.IsLevelCompleted(levelInfo.title);
        if (compleated)
        {
            if (levelInfo.boss)
            {
                background.sprite = bossLevelCompletedSprite;
            }
            else
            {
				// A completed ordinary level uses one sprite in the Basic pack and another in
				// every other pack.
				background.sprite = pack.packId == Singleton<LevelSerialization>.inst.BasicPack.packId ? levelCompleatedSprite : advancedLevelCompletedSprite;
            }
        }
        else if (levelInfo.boss)
        {
            // An uncompleted boss level shows its treasure's sprite instead of the plain available
            // one.
            background.sprite = Singleton<TreasuryController>.inst.FindTreasureForLevel(levelInfo.title).GetTreasureSprite(false);
        }
        else
        {
            background.sprite = levelAvalibleSprite;
        }

        if (open)
        {
            levelClosedImage.enabled = false;
            levelBossClosedImage.enabled = false;
        }
        else
        {
            // While locked, exactly one overlay is enabled: the boss lock for boss levels, the
            // ordinary lock for the rest.
            levelBossClosedImage.enabled = levelInfo.boss;
            levelClosedImage.enabled = !levelBossClosedImage.enabled;
        }

        if (levelInfo.boss)
        {
            // Boss buttons never show a number.
            label.enabled = false;
        }
        else
        {
            label.enabled = open;
            // Drops the first two characters of the title; a title shorter than two characters
            // throws here.
            label.text = levelListItemInfo.title.Remove(0, 2);
        }
    }

    public void PlayLevel()
    {
        // Clicks on locked levels do nothing, not even the click sound.
        if (Singleton<PlayerProgressManager>.inst.IsLevelAvalible(levelInfo.title, packInfo) || Singleton<BuildTypeSettings>.inst.LevelsUnlocked)
        {
            Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
            Singleton<GameView>.inst.StartGame(levelInfo);
        }
    }

    public void ResetState()
    {
    }
}
