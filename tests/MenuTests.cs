/*
 * Drives the game through Play's typed commands from a fresh start and checks the screen text that
 * each command sequence returns, along with what the host records in its log, exceptions and quit
 * flag. Each test begins with Play.Start and then runs taps, back presses and waits through
 * Play.Do, which fails the test as soon as a command is refused. Most tests end with
 * NoMissingTexts, so a missing translation key or a logged exception fails the walk even when
 * every screen looked right.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The menus, the back key, settings, credits and the test screen, as a player taps them.</summary>
    public class MenuTests
    {
        /// <summary>
        /// A missing translation shows up only as a log line, not as an exception, so it is
        /// searched for in Host.Log; any exception at all also fails the check.
        /// </summary>
        private static void NoMissingTexts()
        {
            Assert.DoesNotContain(Host.Log, l => l.Contains("not found in translation list"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void MainMenuOpensItsScreensAndThePageLinks()
        {
            Play.Start();
            Assert.StartsWith("view: SettingsMenuView", Play.Do("MainMenu.ShowSettings"));
            // Back is pressed before each menu button so the tap lands on the main menu rather
            // than on the screen that was just opened.
            Assert.StartsWith("view: TreasuryView", Play.Do("back", "MainMenu.ShowTreasury"));
            Assert.StartsWith("view: TestWindowView", Play.Do("back", "MainMenu.ShowTestWindow"));
            // The three social page buttons leave the view unchanged, so their effect is checked
            // only through the OpenURL lines the host writes to its log.
            Play.Do("back", "MainMenu.GoToFacebook", "MainMenu.GoToTwitter", "MainMenu.GoToVk");
            Assert.Contains("OpenURL: http://facebook.com/sample.games", Host.Log);
            Assert.Contains("OpenURL: http://twitter.com/sample_games", Host.Log);
            Assert.Contains("OpenURL: http://vk.com/sample_games", Host.Log);
            NoMissingTexts();
        }

        [Fact]
        public void SavedGameIsOfferedFirstAndCancelGoesOnToThePacks()
        {
            // OnDevice keeps one preferences file, starting from empty JSON, across both starts,
            // so the level left during the first run is still stored when the game starts again.
            Play.OnDevice("{}", () =>
            {
                Play.Start();
                // Level 1-2 is left part-played after one tap, and quit ends the run with that
                // level unfinished.
                Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel", "BoardHex[3].OnClick", "quit");
                Play.Start();
                // After the restart, opening the packs raises the saved-game popup first instead
                // of going straight to the pack list.
                string screen = Play.Do("MainMenu.ShowPacks");
                Assert.Contains("popup: PopUp", screen);
                Assert.Contains(Localization.GetText("common_savedGame"), screen);
                // Cancelling the popup does not return to the main menu; it goes on to the pack
                // list.
                Assert.StartsWith("view: PacksMenuView", Play.Do("PopUp.CancelPress"));
                NoMissingTexts();
            });
        }

        [Fact]
        public void PacksShowTheirCountsAndLockedPacksTheirPopups()
        {
            Play.Start();
            string packs = Play.Do("MainMenu.ShowPacks");
            // With no progress, each pack shows zero done out of its level count (31, 9 and 9);
            // carriage returns are stripped so the match holds whatever line endings the screen
            // text uses.
            Assert.Contains("Basic\n  0/31\n  Advanced\n  0/9\n  Master\n  0/9", packs.Replace("\r", ""));
            Assert.Contains("PackView[pack2].ShowPack (locked)", packs);

            string advanced = Play.Do("PackView[pack2].ShowPack");
            Assert.Contains("popup: PackAvaliblePopUp", advanced);
            Assert.Contains(Localization.GetText("packs_locked_title"), advanced);
            // Master has its own popup, which is different from the one shown for the locked
            // Advanced pack.
            Assert.Contains("popup: MasterPackPopup", Play.Do("PackAvaliblePopUp.Back", "PackView[pack3].ShowPack"));
            // Back closes the open popup, so pack1 can then be opened and shows its level map.
            Assert.StartsWith("view: LevelsMenuView", Play.Do("back", "PackView[pack1].ShowPack"));
            NoMissingTexts();
        }

        [Fact]
        public void LevelMapShowsDoneOpenAndLockedLevels()
        {
            Play.Start();
            // Two taps on hex 3 finish 1-1; the wait lets the finish sequence run so the offer
            // popup (put off with Later) and the finish panel are up before Menu is tapped.
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-1].PlayLevel",
                "BoardHex[3].OnClick", "BoardHex[3].OnClick", "wait 2", "OfferPopup.Later", "FinishPanel.OnMenuClick");
            string map = Play.Do("back");

            // Only 1-1 is done, yet 1-3 is open while 1-4 is locked, and the boss 1-5 carries its
            // own locked label.
            Assert.Contains("Basic 1/31", map);
            Assert.Contains("LevelView[1-1].PlayLevel (done)", map);
            Assert.Contains("LevelView[1-3].PlayLevel (open)", map);
            Assert.Contains("LevelView[1-4].PlayLevel (locked)", map);
            Assert.Contains("LevelView[1-5].PlayLevel (boss locked)", map);
            // Tapping a locked level is accepted as a command but leaves the level map in place,
            // which is checked on the view manager rather than in the screen text.
            Play.Do("LevelView[1-4].PlayLevel");
            Assert.IsType<LevelsMenuView>(Singleton<ViewManager>.inst.CurrentView);
            NoMissingTexts();
        }

        [Fact]
        public void BackKeyClosesThePopupThenGoesBackThenQuits()
        {
            Play.Start();
            // Visits settings and credits, returns twice to the main menu, then opens the test
            // screen with an offer popup over it.
            Assert.Contains("popup: OfferPopup", Play.Do("MainMenu.ShowSettings", "SettingsMenuView.ShowAuthors", "back",
                "back", "MainMenu.ShowTestWindow", "TestWindowView.OpenOfferPopup"));
            // The first back only closes the popup and leaves the test screen showing.
            Assert.DoesNotContain("popup:", Play.Do("back"));
            Assert.StartsWith("view: MainMenu", Play.Do("back"));
            // On the main menu back has nowhere left to go, so the host records a quit.
            Play.Do("back");
            Assert.True(Host.Quitted);
        }

        [Fact]
        public void CreditsOpenFromSettingsAndGoBackToThem()
        {
            Play.Start();
            string credits = Play.Do("MainMenu.ShowSettings", "SettingsMenuView.ShowAuthors");
            Assert.StartsWith("view: AuthorsView", credits);
            Assert.Contains(Localization.GetText("credits_credits"), credits);
            // Credits return to settings through their own button, not through back.
            Assert.StartsWith("view: SettingsMenuView", Play.Do("AuthorsView.ToSettings"));
            NoMissingTexts();
        }

        /// <summary>
        /// Each row names a test-screen handler, the popup it must open, and a translation key
        /// whose text must appear; the last two rows open the same popup in its unlocked and locked
        /// forms.
        /// </summary>
        [Theory]
        [InlineData("OpenOfferPopup", "OfferPopup", "common_offer_OfferPack1")]
        [InlineData("OpenBossPopup", "BossStartPopup", "treasure_tr6_title")]
        [InlineData("OpenFinishGamePopup", "FinishGamePopup", "game_сompleted")]
        [InlineData("OpenPackAvailablePopup", "PackAvaliblePopUp", "packs_unlocked_title")]
        [InlineData("OpenPackUnavailablePopup", "PackAvaliblePopUp", "packs_locked_title")]
        public void TestScreenOpensEachPopupWithItsData(string handler, string popup, string textKey)
        {
            Play.Start();
            string screen = Play.Do("MainMenu.ShowTestWindow", "TestWindowView." + handler);
            Assert.Contains("popup: " + popup, screen);
            // The expected text is looked up at run time, so the test follows the current
            // translation rather than fixed strings.
            Assert.Contains(Localization.GetText(textKey), screen);
            NoMissingTexts();
        }
    }
}
