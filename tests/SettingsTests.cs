/*
 * Tests that drive the game through Play.Start and Play.Do command strings and then check the
 * returned screen text, Host.Log, PlayerPrefs and singleton state. They cover the settings
 * switches across a restart, the two reset questions, rating, analytics and the choice of build
 * configurator. MakeProgress is shared setup: it leaves the game on the first reset question, so
 * each reset test begins by answering it. Build settings are passed as a callback to Play.Start so
 * they are in place before BuildConfigurator.Instance is first asked for.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The settings screen's switches, reset and rate; analytics; the build types.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Command that opens the settings screen from the main menu.
        /// </summary>
        private const string Settings = "MainMenu.ShowSettings";

        /// <summary>
        /// Each call counts the log lines starting with "Sound: "; tests compare two counts to see
        /// how many were logged in between.
        /// </summary>
        private static int Sounds() { return Host.Log.FindAll(l => l.StartsWith("Sound: ")).Count; }

        [Fact]
        public void SwitchesFlipSlideAndKeepTheirSettingAcrossARestart()
        {
            // Both starts below run on one device whose prefs begin as an empty JSON object, so
            // the second start sees what the first one saved.
            Play.OnDevice("{}", () =>
            {
                Play.Start();
                Assert.True(Singleton<AudioController>.inst.musicSource.isPlaying);
                string screen = Play.Do(Settings, "SoundButton.OnMouseClick", "MusicButton.OnMouseClick", "NotificationsButton.OnMouseClick");
                Assert.Contains("SoundButton.OnMouseClick (off)", screen);
                Assert.Contains("MusicButton.OnMouseClick (off)", screen);
                Assert.Contains("NotificationsButton.OnMouseClick (off)", screen);
                Assert.False(Singleton<AudioController>.inst.musicSource.isPlaying);
                // With sound off, going to the authors screen and back logs no sound.
                int sounds = Sounds();
                Play.Do("SettingsMenuView.ShowAuthors", "AuthorsView.ToSettings");
                Assert.Equal(sounds, Sounds());

                // Turning sync on first shows a popup, and the switch reads on only after OK.
                Assert.Contains("popup: PopUp", Play.Do("SyncButton.OnMouseClick"));
                Assert.Contains("SyncButton.OnMouseClick (on)", Play.Do("PopUp.OkPress"));
                Play.Do("quit");

                // Restart on the same prefs: music stays off and the switched-off settings still
                // read off.
                screen = Play.Start() + Play.Do(Settings);
                Assert.False(Singleton<AudioController>.inst.musicSource.isPlaying);
                Assert.Contains("SoundButton.OnMouseClick (off)", screen);
                Assert.Contains("NotificationsButton.OnMouseClick (off)", screen);
                // The sync switch is checked only after a two-second wait on the settings screen.
                Assert.Contains("SyncButton.OnMouseClick (on)", Play.Do("wait 2"));
                sounds = Sounds();
                Assert.Contains("SoundButton.OnMouseClick (on)", Play.Do("SoundButton.OnMouseClick"));
                Play.Do("SettingsMenuView.ShowAuthors");
                // With sound on again, the click and the move to the authors screen together add
                // two Sound lines.
                Assert.Equal(sounds + 2, Sounds());
            });
        }

        /// <summary>Progress to reset: level 1-1 won, a treasure, a saved game, ads removed, hints spent.</summary>
        private static PlayerProgressManager MakeProgress()
        {
            Play.Start();
            // Wins 1-1 with two clicks on hex 3, returns to the level list, then starts 1-2, uses
            // a hint on hex 0 and pauses, which leaves 1-2 as an unfinished game.
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-1].PlayLevel", "BoardHex[3].OnClick", "BoardHex[3].OnClick",
                "wait 2", "OfferPopup.Later", "FinishPanel.OnMenuClick", "back", "LevelView[1-2].PlayLevel", "BoardHex[0].OnClick", "GameView.GamePause True");
            var progress = Singleton<PlayerProgressManager>.inst;
            Singleton<TreasuryController>.inst.FindTreasureById("tr3").Unlock();
            progress.SetRemovedAds();
            progress.SetHintsAvalible(1);
            // Ends on the first reset question, which each caller answers.
            Play.Do("GamePausePanel.GoToLevelListView", "back", "back", Settings, "SettingsMenuView.ResetGame");
            return progress;
        }

        [Theory]
        [InlineData("PopUp.CancelPress")]
        [InlineData("PopUp.OkPress", "PopUp.CancelPress")]
        public void DecliningEitherResetQuestionKeepsEverything(params string[] answers)
        {
            var progress = MakeProgress();
            string screen = Play.Do(answers);
            Assert.Contains(Localization.GetText("settings_resetGame_notReseted"), screen);
            Assert.True(progress.IsLevelCompleted("1-1"));
            Assert.True(progress.HasUncompletedGames());
            Assert.Equal(1, progress.GetHintsAvalible());
        }

        [Fact]
        public void ResetClearsProgressButKeepsWhatWasBought()
        {
            var progress = MakeProgress();
            // Two OKs pass both questions.
            Assert.Contains(Localization.GetText("settings_resetGame_reseted"), Play.Do("PopUp.OkPress", "PopUp.OkPress"));
            Assert.False(progress.IsLevelCompleted("1-1"));
            Assert.False(Singleton<TreasuryController>.inst.FindTreasureById("tr3").Unlocked);
            Assert.False(progress.HasUncompletedGames());
            Assert.False(PlayerPrefs.HasKey("granny_progress_lev_pack1"));
            Assert.True(progress.IsRemovedAds);
            // With 1 hint left, reset gives the build's StartHints; with 40 hints, ResetProgress
            // below leaves 40, and unlimited hints survive it too.
            Assert.Equal(BuildConfigurator.Instance.Hints.StartHints, progress.GetHintsAvalible());

            progress.SetHintsAvalible(40);
            progress.ResetProgress();
            Assert.Equal(40, progress.GetHintsAvalible());
            progress.SetUnlimitedHints();
            progress.ResetProgress();
            Assert.True(progress.IsUnlimitedHints);
        }

        [Fact]
        public void ResetWithSyncOnAsksWhetherToTurnSyncOff()
        {
            Play.Start();
            // Sync is turned on before the reset, so the question after the first OK asks about
            // turning sync off.
            Play.Do(Settings, "SyncButton.OnMouseClick", "PopUp.OkPress", "SettingsMenuView.ResetGame", "PopUp.OkPress");
            Assert.Contains(Localization.GetText("settings_resetGame_sync_disable"), Play.Do("PopUp.OkPress"));
            // Agreeing switches sync off, both on the switch and in SyncController.
            Assert.Contains("SyncButton.OnMouseClick (off)", Play.Do("PopUp.OkPress"));
            Assert.False(Singleton<SyncController>.inst.IsSyncEnabled);
        }

        [Fact]
        public void RateOpensTheStorePageAndIsNotAskedAgain()
        {
            Play.Start();
            string screen = Play.Do(Settings, "SettingsMenuView.RateGame");
            // Rating opens the store page, unlocks tr15 with its popup and marks the game rated.
            Assert.Contains("OpenURL: market://details?id=com.bravinor.hex.nd", Host.Log);
            Assert.Contains("popup: TreasureRecievedPopup", screen);
            Assert.True(Singleton<TreasuryController>.inst.FindTreasureById("tr15").Unlocked);
            Assert.True(Singleton<ApplicationController>.inst.IsGameRated);

            Singleton<PlayerProgressManager>.inst.SaveLevelCompleted("1-1");
            // With the game rated, opening a pack after a won level brings no PopUp.
            Assert.DoesNotContain("popup: PopUp", Play.Do("TreasureRecievedPopup.Close", "back", "MainMenu.ShowPacks", "PackView[pack1].ShowPack"));
        }

        [Fact]
        public void AnalyticsEventsReachTheLogUnlessStatisticsAreOff()
        {
            Play.Start();
            Assert.Contains("Analytics [Flurry] Game.Screen.Main", Host.Log);
            // Setting analytics_disabled directly stops the Settings screen event.
            PlayerPrefs.SetInt("analytics_disabled", 1);
            Play.Do(Settings);
            Assert.DoesNotContain(Host.Log, l => l.Contains("Screen.Settings"));

            // The callback turns statistics off before the start; the check counts on this start
            // beginning a fresh log, since the first start logged an Analytics line.
            Play.Start(() => Singleton<BuildTypeSettings>.inst.StatisticsCollection = false);
            Play.Do(Settings);
            Assert.DoesNotContain(Host.Log, l => l.StartsWith("Analytics"));
        }

        /// <summary>The build's settings, set before BuildConfigurator.Instance is first asked for.</summary>
        private static void NewBuild(BuildConfigurator.BuildType type, bool overridePlatform)
        {
            Singleton<BuildTypeSettings>.inst.BuildType = type;
            Singleton<BuildTypeSettings>.inst.OverridePlatfrom = overridePlatform;
        }

        /// <summary>
        /// Without the override, AppleStore and Tizen builds get GooglePlayConfig; with it, their
        /// own config; both Amazon types get their own config without it.
        /// </summary>
        [Theory]
        [InlineData(BuildConfigurator.BuildType.AppleStore, false, typeof(GooglePlayConfig))]
        [InlineData(BuildConfigurator.BuildType.AppleStore, true, typeof(AppleStoreConfig))]
        [InlineData(BuildConfigurator.BuildType.Tizen, false, typeof(GooglePlayConfig))]
        [InlineData(BuildConfigurator.BuildType.Tizen, true, typeof(TizenConfig))]
        [InlineData(BuildConfigurator.BuildType.Amazon, false, typeof(AmazonConfig))]
        [InlineData(BuildConfigurator.BuildType.AmazonUnderground, false, typeof(AmazonUndergroundConfig))]
        public void BuildConfiguratorFollowsTheBuildSettings(BuildConfigurator.BuildType type, bool overridePlatform, Type expected)
        {
            // NewBuild runs as the start callback, before BuildConfigurator.Instance is first
            // built.
            Play.Start(() => NewBuild(type, overridePlatform));
            Assert.IsType(expected, BuildConfigurator.Instance);
        }

        [Fact]
        public void TizenBuildHidesSyncNotificationsAndSharing()
        {
            Environment.SetEnvironmentVariable("GAME_BUILD", "Tizen");
            try { Play.Start(); }
            finally { Environment.SetEnvironmentVariable("GAME_BUILD", null); }
            string settings = Play.Do(Settings);
            Assert.DoesNotContain("SyncButton", settings);
            Assert.DoesNotContain("NotificationsButton", settings);
            Assert.Contains("SoundButton", settings);
            Assert.DoesNotContain("TreasuryView.Share", Play.Do("back", "MainMenu.ShowTreasury"));
        }
    }
}
