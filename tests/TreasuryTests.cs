/*
 * Tests of the treasury: locked and unlocked treasures on screen, the events that unlock them, the
 * popups that follow, sharing, reset, and the circle game opened by rubbing a treasure. Each test
 * starts the game, drives it with command strings and checks the screen text, PlayerPrefs,
 * Host.Log and TreasuryController state. StartWith builds a prefs file in which each given key has
 * the value 1, which is how treasures start unlocked.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class TreasuryTests
    {
        /// <summary>A start with these saved preferences (ints), GAME_PREFS restored after it.</summary>
        private static string StartWith(params string[] keys)
        {
            // StartWith("treasure_unlocked_tr2") gives {"ints":{"treasure_unlocked_tr2":1}}.
            return Play.StartWith("{\"ints\":{" + string.Join(",", keys.Select(k => "\"" + k + "\":1")) + "}}");
        }

        /// <summary>
        /// Shortcut to the treasury singleton of the running game.
        /// </summary>
        private static TreasuryController Treasury => Singleton<TreasuryController>.inst;

        [Fact]
        public void TreasuryTintsLockedTreasuresTellsHowToGetThemAndShowsUnlockedOnes()
        {
            StartWith("treasure_unlocked_tr2");
            string screen = Play.Do("MainMenu.ShowTreasury");
            Assert.Contains("ClickTreasure tr1 (locked)", screen);
            // A locked treasure is listed with "(locked)", an unlocked one with two spaces after
            // its id.
            Assert.Contains("ClickTreasure tr2  ", screen);
            Assert.Contains("ClickTreasure tr17 (locked)", screen);
            foreach (var (id, how) in new[] { ("tr1", "beat the boss on level 5 (Basic)."), ("tr12", "beat the boss on level 9 (Master)."),
                ("tr13", "finish every level in the game."), ("tr16", "watch 10 videos."), ("tr17", "score 100 points in the circle game.") })
            {
                // Each locked treasure shows how to get it; OK closes that popup before the next
                // click.
                Assert.Contains("  To get this treasure, " + how, Play.Do("TreasuryView.ClickTreasure " + id));
                Play.Do("PopUp.OkPress");
            }
            screen = Play.Do("TreasuryView.ClickTreasure tr2");
            // An unlocked treasure opens its info popup with name, text and the treasure2 sprite,
            // and back closes it.
            Assert.Contains("popup: TreasureInfoPopup\n  Brass Compass\n  Its needle always points to the next puzzle.", screen);
            Assert.Equal("treasure2", Singleton<TreasureInfoPopup>.inst.treasureImage.sprite.name);
            Assert.DoesNotContain("TreasureInfoPopup", Play.Do("back"));
        }

        [Fact]
        public void AnEventUnlocksItsTreasureAndItsPopupLeadsToTheTreasury()
        {
            Play.Start();
            string screen = Play.Do("MainMenu.ShowSettings", "SettingsMenuView.RateGame");
            Assert.Contains("popup: TreasureRecievedPopup", screen);
            Assert.Contains("  Shining Star", screen);
            screen = Play.Do("TreasureRecievedPopup.ToTreasury");
            // The button on the reward popup closes it and opens the treasury, where tr15 is now
            // unlocked.
            Assert.StartsWith("view: TreasuryView", screen);
            Assert.DoesNotContain("popup:", screen);
            Assert.Contains("ClickTreasure tr15  ", screen);
        }

        [Fact]
        public void ShareTreasureWonOnTheFinishPanelWaitsForItsNextButton()
        {
            Play.Start();
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel", "drag 0 2", "wait 1",
                "OfferPopup.Later", "FinishPanel.Share", "SharePopUp.ShareFB", "wait 1");
            // Sharing a finished level does not show its reward popup at once; it is only
            // scheduled.
            Assert.DoesNotContain("TreasureRecievedPopup", Play.Do("PopUp.OkPress"));
            Assert.True(Treasury.treasure14PopupScheduled);
            string screen = Play.Do("FinishPanel.OnNextClick");
            Assert.Contains("popup: TreasureRecievedPopup", screen);
            Assert.Contains("  Paper Pigeon", screen);
            // The Next click shows the reward popup instead of moving on, so the level is still
            // 1-2 and the flag is cleared; only the next click reaches 1-3.
            Assert.Equal("1-2", Singleton<GameView>.inst.currentLevel.title);
            Assert.False(Treasury.treasure14PopupScheduled);
            Play.Do("TreasureRecievedPopup.Close", "FinishPanel.OnNextClick");
            Assert.Equal("1-3", Singleton<GameView>.inst.currentLevel.title);
        }

        [Fact]
        public void UnlimitedHintsUnlockTheVideoTreasureWhenTheTreasuryOpens()
        {
            Play.Start();
            Play.Do("MainMenu.ShowTreasury");
            Assert.False(Treasury.FindTreasureById("tr16").Unlocked);
            // The fake store pays the next purchase, so buying unlimited hints goes through.
            FakeStore.PayNextPurchase();
            Play.Do("back", "MainMenu.ShowPacks", "PacksMenuView.ToShop", "OfferPopup.Later", "ShopView.BuyInfHints", "wait 1");
            Assert.True(Singleton<PlayerProgressManager>.inst.IsUnlimitedHints);
            // Unlimited hints alone do not unlock tr16; it unlocks when the treasury opens again.
            Assert.False(Treasury.FindTreasureById("tr16").Unlocked);
            Assert.Contains("ClickTreasure tr16  ", Play.Do("PacksMenuView.ToMainMenu", "MainMenu.ShowTreasury"));
        }

        [Fact]
        public void ResettingProgressLocksEveryTreasure()
        {
            StartWith("treasure_unlocked_tr1", "treasure_unlocked_tr13", "treasure_unlocked_tr17");
            Play.Do("MainMenu.ShowSettings", "SettingsMenuView.ResetGame", "PopUp.OkPress", "PopUp.OkPress", "PopUp.OkPress",
                "SettingsMenuView.ToMainMenu");
            // After the reset no treasure_unlocked key is left for any treasure.
            Assert.All(Treasury.treasuries, t => Assert.False(PlayerPrefs.HasKey("treasure_unlocked_" + t.treasuryId)));
            string screen = Play.Do("MainMenu.ShowTreasury");
            // Splitting on "(locked)" gives one more piece than there are labels: 17 locked
            // treasures give 18 pieces.
            Assert.Equal(17, screen.Split("(locked)").Length - 1);
        }

        [Fact]
        public void TreasuryShareTakesAScreenshotAndOpensTheSharePopup()
        {
            Play.Start();
            Assert.Contains("popup: SharePopUp", Play.Do("MainMenu.ShowTreasury", "TreasuryView.Share"));
            // The share first takes a screenshot, kept in finishedLevelTex.
            Assert.NotNull(Singleton<ScreenshotMaker>.inst.finishedLevelTex);
            Play.Do("SharePopUp.ShareFB", "wait 1", "PopUp.OkPress");
            Assert.Contains("Analytics [Flurry, Google, Unity] Game.Share {Network=FB, Type=Treasury}", Host.Log);
            // The share is logged with Type=Treasury, and sharing from the treasury leaves tr14
            // locked.
            Assert.False(Treasury.FindTreasureById("tr14").Unlocked);
        }

        [Fact]
        public void RubbingTheCircleTreasureOpensTheCircleAndLeavingKeepsTheBestScore()
        {
            StartWith("treasure_unlocked_tr1", "treasure_unlocked_tr6");
            Play.Do("MainMenu.ShowTreasury", "TreasuryView.ClickTreasure tr1");
            // A single drag on tr1 gives command output that is not empty.
            Assert.NotEqual(string.Empty, Commands.Run("RubDetector.OnDrag 40,0"));
            string[] rub = { "RubDetector.OnDrag 40,0", "RubDetector.OnDrag -40,0", "RubDetector.OnDrag 40,0", "RubDetector.OnDrag -40,0" };
            Play.Do("TreasureInfoPopup.Close", "TreasuryView.ClickTreasure tr6");
            // Four alternating drags on tr6 leave its info popup open; the fifth opens the circle
            // game with score 0.
            Assert.Contains("popup: TreasureInfoPopup", Play.Do(rub));
            string screen = Play.Do("RubDetector.OnDrag 40,0");
            Assert.Equal("popup: CircleView\n  0\n  buttons: CircleView.Back\n", screen);
            GameManager.Instance.Level.Character.Score = 42;
            // A score set on the character shows on screen after a 0.1 s wait.
            Assert.Contains("  42", Play.Do("wait 0.1"));
            screen = Play.Do("back");
            Assert.StartsWith("view: TreasuryView", screen);
            Assert.DoesNotContain("popup:", screen);
            // Leaving the circle returns to the treasury and saves 42 as the best score.
            Assert.Equal(42, PlayerPrefs.GetInt("circle_best_score"));
            Play.Do("TreasuryView.ClickTreasure tr6");
            Play.Do(rub);
            Play.Do("RubDetector.OnDrag 40,0");
            GameManager.Instance.Level.Character.Score = 7;
            Assert.StartsWith("view: TreasuryView", Play.Do("CircleView.Back"));
            // A later score of 7 leaves the best at 42.
            Assert.Equal(42, PlayerPrefs.GetInt("circle_best_score"));
            // Over both openings, exactly one log line ends with Game.CircleStarted.1.
            Assert.Single(Host.Log, l => l.EndsWith("Game.CircleStarted.1"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TreasuriesFollowTheBossLevelsInOrderAndEachEventUnlocksItsOwnOnce()
        {
            Play.Start();
            var bosses = Singleton<LevelSerialization>.inst.AllLevelsList.Where(l => l.boss).Select(l => l.title).ToList();
            Assert.Equal(12, bosses.Count);
            // The 12 boss levels, in list order, map to tr1 to tr12.
            for (int i = 0; i < 12; i++) Assert.Equal("tr" + (i + 1), Treasury.FindTreasureForLevel(bosses[i]).treasuryId);
            Assert.Null(Treasury.FindTreasureForLevel("1-1"));
            Assert.Null(Treasury.FindTreasureById("tr18"));
            // tr17 has no level, there is no tr18, and 17 treasures exist in all.
            Assert.Equal(string.Empty, Treasury.FindTreasureById("tr17").levelTitle);
            Assert.Equal(17, Treasury.treasuries.Count);
            foreach (var (e, id) in new[] { (TreasuryController.TreasureEventType.FullProgress, "tr13"), (TreasuryController.TreasureEventType.ShareLevel, "tr14"),
                (TreasuryController.TreasureEventType.RateGame, "tr15"), (TreasuryController.TreasureEventType.VideoViewsCompleted, "tr16") })
            {
                Treasury.ReportEvent(e);
                Assert.True(Treasury.FindTreasureById(id).Unlocked);
                Assert.Equal(Localization.GetText("treasure_" + id + "_title"), Singleton<TreasureRecievedPopup>.inst.treasureNameText.text);
                Play.Do("TreasureRecievedPopup.Close");
                // Reporting the same event again neither shows the popup nor logs another unlock,
                // so the four events give four log lines.
                Treasury.ReportEvent(e);
                Assert.DoesNotContain("TreasureRecievedPopup", Commands.Screen());
            }
            Assert.False(Treasury.treasure14PopupScheduled);
            Assert.Equal(4, Host.Log.Count(l => l.Contains("Game.TreasureUnlocked.")));
        }
    }
}
