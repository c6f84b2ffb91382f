/*
 * Drives the game with Play command strings and checks the screen text it returns, Host.Log lines,
 * PlayerPrefs, scheduled notifications and the posts kept by the four share networks. Start turns
 * preferences and an optional saved server config into the JSON that Play.StartWith takes, Config
 * shapes that config, Solve finishes a level, and Posts gathers every network's posts under a
 * two-letter tag. The recommendation test starts the server program as a separate process on a
 * free loopback port, points GAME_SERVER at it and restores the variable and UI culture
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using BraviNor.PlatformUtils;
using ChartboostSDK;
using com.playGenesis.VkUnityPlugin;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Kind = ShareHelper.ShareType;
using Net = ShareHelper.NetworkType;

namespace Tests
{
    /// <summary>Ads, sharing, local notifications and the recommendation banner.</summary>
    public class AdsShareNotificationTests
    {
        /// <summary>Starts with these preferences and this saved server config (the one used offline).</summary>
        static string Start(object config, params (string key, int value)[] ints)
        {
            // With a null config the strings object stays empty, so no saved server config is
            // stored; ToDictionary throws if two ints share a key.
            var strings = new Dictionary<string, string>();
            if (config != null) strings["server_config"] = JsonConvert.SerializeObject(config);
            return Play.StartWith(JsonConvert.SerializeObject(new { ints = ints.ToDictionary(i => i.key, i => i.value), strings }));
        }

        /// <summary>
        /// The admob and chartboost arguments go into aFSAc and aFSCc, aVCc and aVUc are fixed, and
        /// aFSLN lists the levels; Config(1, 0, "1-2") gives {aFSAc:1, aFSCc:0, aVCc:1, aVUc:0,
        /// aFSLN:["1-2"]}.
        /// </summary>
        static object Config(int admob, int chartboost, params string[] fsLevels) => new { aFSAc = admob, aFSCc = chartboost, aVCc = 1, aVUc = 0, aFSLN = fsLevels };

        /// <summary>Plays level 1-N (0: the open one) to its end: each hex dragged to its solution cell and turned as there.</summary>
        static string Solve(int n)
        {
            // With n = 0 no navigation happens, so the level already open is solved, as after
            // OnNextClick has moved on to the next one.
            if (n > 0) Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-" + n + "].PlayLevel");
            string screen = Play.Solve();
            // Every solve must end on the FinishPanel popup; the screen is handed back for further
            // checks.
            Assert.Contains("popup: FinishPanel", screen);
            return screen;
        }

        /// <summary>
        /// Tags FB, TW, VK and IN equal the last two letters of the share commands, which the
        /// network test relies on; a VK entry also carries its attachments.
        /// </summary>
        static List<string> Posts() => SPFacebook.Instance.Posts.Select(p => "FB " + p.caption)
            .Concat(SPTwitter.Instance.Posts.Select(p => "TW " + p.text))
            .Concat(VkApi.VkApiInstance.WallPosts.Select(p => "VK " + p.message + " " + p.attachments))
            .Concat(SPInstagram.Instance.Posts.Select(p => "IN " + p.text)).ToList();

        /// <summary>
        /// The rows show that the level list decides whether any ad follows 1-2: AdMob when only it
        /// is on, Chartboost when it is on or both are off, AdMob when Chartboost has no ad ready,
        /// and nothing for a level outside the list or with removed_ads set to 1.
        /// </summary>
        [Theory]
        [InlineData(1, 0, "1-2", false, 0, "AdMob: showing")]
        [InlineData(0, 1, "1-2", false, 0, "Chartboost: showing an interstitial")]
        [InlineData(0, 0, "1-2", false, 0, "Chartboost: showing an interstitial")]
        [InlineData(0, 1, "1-2", true, 0, "AdMob: showing")]
        [InlineData(1, 0, "1-9", false, 0, null)]
        [InlineData(1, 0, "1-2", false, 1, null)]
        public void FullScreenAdOnNextOnlyOnConfigLevelsWhileAdsOn(int admob, int chartboost, string fsLevel, bool noChartboostAd, int removedAds, string ad)
        {
            Start(Config(admob, chartboost, fsLevel), ("removed_ads", removedAds));
            Chartboost.NoAdReady = noChartboostAd;
            Solve(2);
            // Whether or not an ad shows, OnNextClick plus one waited frame must reach level 3.
            Assert.Contains("Basic 3", Play.Do("FinishPanel.OnNextClick", "wait 1"));
            // Assert.Single makes a second ": showing" line fail the row as well as a wrong
            // network.
            var shown = Host.Log.Where(l => l.Contains(": showing")).ToList();
            if (ad == null) Assert.Empty(shown);
            else Assert.StartsWith(ad, Assert.Single(shown));
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>With a Chartboost video that failed to load, the next request caches one for the one after.</summary>
        [Theory]
        [InlineData(false, false, "Chartboost,Chartboost")]
        [InlineData(true, true, "Unity Ads,Unity Ads")]
        [InlineData(true, false, "Unity Ads,Chartboost")]
        public void RewardedVideoForTheVideoHintAndTheBossSkip(bool noChartboostAd, bool stillNoAd, string videos)
        {
            // Levels 1-1 to 1-4 completed make 1-5 open with the boss popup, and hints start at 0
            // so the video hint's credit reads as exactly 1.
            Start(Config(0, 1), Enumerable.Range(1, 4).Select(n => ("level_completed_1-" + n, 1)).Append(("hints", 0)).ToArray());
            Chartboost.NoAdReady = noChartboostAd;
            Chartboost.NoAdReady = stillNoAd;
            Play.Do("MainMenu.ShowPacks", "PacksMenuView.ToShop", "OfferPopup.Later", "ShopView.GetVideoHint", "wait 1");
            Assert.Equal(1, PlayerPrefs.GetInt("hints"));
            Assert.Contains("popup: BossStartPopup", Play.Do("PackView[pack1].ShowPack", "PopUp.CancelPress", "LevelView[1-5].PlayLevel"));
            Assert.Contains("Basic 6", Play.Do("BossStartPopup.Skip", "wait 1"));
            // One video is expected for the hint and one for the boss skip, in order, each named
            // by the log text before its first colon.
            Assert.Equal(videos, string.Join(",", Host.Log.Where(l => l.StartsWith("Chartboost: showing a rewarded") || l.StartsWith("Unity Ads: showing")).Select(l => l.Substring(0, l.IndexOf(':')))));
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(0, "Shown,Hidden,Shown,Hidden,Stopped")]
        [InlineData(1, "")]
        public void BannerHiddenOnPauseAndShownOnContinue(int removedAds, string banner)
        {
            Start(null, ("removed_ads", removedAds));
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel");
            Play.Do("GameView.GamePause", "GamePausePanel.ContinuePlay", "GameView.GamePause", "GamePausePanel.ContinuePlay", "GameView.GamePause", "GamePausePanel.GoToLevelListView");
            // Substring(14) strips "AdMob: banner ", which is 14 characters; with removed_ads set
            // to 1 no banner line is logged at all.
            Assert.Equal(banner, string.Join(",", Host.Log.Where(l => l.StartsWith("AdMob: banner ")).Select(l => l.Substring(14))));
        }

        [Fact]
        public void SharingASolvedLevelPostsAndReportsTheShareLevelTreasure()
        {
            Start(null);
            Solve(2);
            Assert.Contains("SharePopUp.ShareTW", Play.Do("FinishPanel.Share"));
            Assert.Contains("Shared! Thank you.", Play.Do("SharePopUp.ShareTW"));
            Play.Do("PopUp.OkPress");
            // Sharing unlocks treasure tr14 at once, so the finish panel's next click leads to
            // TreasureRecievedPopup.
            Assert.Equal(1, PlayerPrefs.GetInt("treasure_unlocked_tr14"));
            Assert.Contains("popup: TreasureRecievedPopup", Play.Do("FinishPanel.OnNextClick"));
            Assert.StartsWith("TW ", Assert.Single(Posts()));
            Assert.Contains(Host.Log, l => l.EndsWith("Game.Share {Network=Twitter, Type=LevelCompleted, Level=1-2}"));
        }

        [Theory]
        [InlineData(true, "SharePopUp.ShareFB", "VK", "VK")]
        [InlineData(true, "SharePopUp.ShareVK", "FB", "Facebook")]
        [InlineData(false, "FinishGamePopup.ShareTW", "IN", "Instagramm")]
        [InlineData(false, "FinishGamePopup.ShareIN", "TW", "Twitter")]
        public void EachNetworkButtonPostsAndNetworksSwitchedOffHaveNone(bool treasury, string share, string off, string offNetwork)
        {
            Start(null);
            // Switches one network off through its field named network + "SharingEnabled"; the
            // finally block sets it back so later tests see it on again.
            var social = BuildConfigurator.Instance.Social;
            var flag = social.GetType().GetField(offNetwork + "SharingEnabled");
            flag.SetValue(social, false);
            try
            {
                // Treasury rows share from TreasuryView, the others open FinishGamePopup straight
                // from the test window.
                string screen = treasury ? Play.Do("MainMenu.ShowTreasury", "TreasuryView.Share") : Play.Do("MainMenu.ShowTestWindow", "TestWindowView.OpenFinishGamePopup");
                Assert.DoesNotContain("Share" + off, screen);
                Assert.Contains(share, screen);
                Assert.Contains("Shared! Thank you.", Play.Do(share));
                // Only the finish-game path returns to its popup after the thank-you is dismissed.
                Assert.Equal(!treasury, Play.Do("PopUp.OkPress").Contains("popup: FinishGamePopup"));
                Assert.StartsWith(share.Substring(share.Length - 2), Assert.Single(Posts()));
                Assert.Empty(Host.Exceptions);
            }
            finally { flag.SetValue(social, true); }
        }

        /// <summary>
        /// The link ends with a URL-encoded referrer (%26 is &amp;, %3D is =); only the
        /// LevelCompleted row with level 1-7 adds utm_term, the FB row checks no link, and the
        /// null-image row expects a false result and no post.
        /// </summary>
        [Theory]
        [InlineData(Net.Twitter, Kind.LevelCompleted, "1-7", "TW I just solved this", "Twitter%26utm_medium%3DShareLevel%26utm_term%3D1-7")]
        [InlineData(Net.Instagramm, Kind.LevelCompleted, null, "IN I just solved this", "Instagramm%26utm_medium%3DShareLevel")]
        [InlineData(Net.VK, Kind.GameCompleted, null, "VK I solved every puzzle", "VK%26utm_medium%3DShareGameCompleted")]
        [InlineData(Net.Twitter, Kind.Treasury, null, "TW Look at the treasures", "Twitter%26utm_medium%3DShareTreasury")]
        [InlineData(Net.FB, Kind.Treasury, null, "FB ", null)]
        [InlineData(Net.FB, Kind.Treasury, "no image", null, null)]
        public void ShareHelperPostsTheTextAndLinkOfTheShare(Net network, Kind kind, string level, string post, string link)
        {
            Start(null);
            bool? result = null;
            // The "no image" marker gives a null texture and is still passed on as the level.
            ShareHelper.Share(network, kind, level == "no image" ? null : new Texture2D(8, 8), r => result = r, level);
            // Network answers are scheduled for a later frame, so the callback runs only after
            // this wait; a result left null fails Assert.Equal.
            Play.Do("wait 1");
            Assert.Equal(post != null, result);
            if (post == null) Assert.Empty(Posts());
            else Assert.StartsWith(post, Assert.Single(Posts()));
            if (link != null) Assert.EndsWith("https://games.example/crystalux?referrer=utm_source%3D" + link, Posts()[0]);
        }

        [Fact]
        public void ReminderOnPauseCancelledOnReturnAndItsHintsCreditedOnce()
        {
            // One hint counts as low, so the reminder carries the hints line and its bonus: 1 + 2
            // = 3 after the click.
            Start(null, ("hints", 1));
            Play.Do("pause");
            var reminder = Assert.Single(Notifications.Scheduled);
            Assert.Contains(reminder.Message, Localization.GetStringsList("common_notifications"));
            Assert.Equal("Come back now and get 2 free hints!", reminder.Message2);
            Play.Do("resume");
            Assert.Empty(Notifications.Scheduled);
            // The bonus is credited once even though the game pauses again after the click;
            // afterwards no reminder is left to click and NotificationClicked is logged once.
            Play.Do("pause", "notification", "pause", "resume");
            Assert.Equal(3, PlayerPrefs.GetInt("hints"));
            Assert.Equal("no reminder scheduled", Example.Commands.Run("notification"));
            Assert.Single(Host.Log, l => l.Contains("NotificationClicked"));
            // The settings button turns reminders off, so this pause schedules none; clicking it
            // again turns them back on and quitting schedules one.
            Play.Do("MainMenu.ShowSettings", "NotificationsButton.OnMouseClick", "pause");
            Assert.Empty(Notifications.Scheduled);
            Play.Do("resume", "NotificationsButton.OnMouseClick", "quit");
            Assert.Single(Notifications.Scheduled);
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>
        /// Rows: 0 hints gets the hints line and ends at 0 + 2 = 2; 2 hints gets no line and stays
        /// 2; -999 gets no line and stays unchanged.
        /// </summary>
        [Theory]
        [InlineData(0, 2, true)]
        [InlineData(2, 2, false)]
        [InlineData(-999, -999, false)]
        public void NotificationBonusOnlyWhenHintsAreLow(int hints, int after, bool hintsLine)
        {
            Start(null, ("hints", hints));
            Play.Do("pause");
            // Single() also requires that exactly one reminder was scheduled on pause.
            Assert.Equal(hintsLine, Notifications.Scheduled.Single().Message2 != null);
            Play.Do("notification");
            Assert.Equal(after, PlayerPrefs.GetInt("hints"));
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>The server's config enables it; the device's language (German) has no text of its own.</summary>
        [Fact]
        public void RecommendationTakesThePlaceOfOneFullScreenAdADayAndOpensItsLink()
        {
            int port;
            // Binding port 0 lets the system pick a free loopback port, which is released again
            // for the server to take.
            using (var l = new TcpListener(IPAddress.Loopback, 0)) { l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
            string url = "http://127.0.0.1:" + port, old = Environment.GetEnvironmentVariable("GAME_SERVER"), config = Path.GetTempFileName();
            // The server's config route returns this file as written, and the game reads the
            // recommendation fields and full-screen levels from it.
            File.WriteAllText(config, JsonConvert.SerializeObject(new { aFSAc = 1, aFSCc = 0, aFSLN = new[] { "1-2", "1-3" }, rEn = true, rImage = "r.png",
                rLink = "https://games.example/r", rId = "r", rDesc = new[] { new { loc = "en", text = "Try it!" } } }));
            // The server's build output is found by swapping /tests/bin/ for /stubs/server/bin/ in
            // the test's own base directory.
            var server = Process.Start("dotnet", $"\"{AppContext.BaseDirectory.Replace("/tests/bin/", "/stubs/server/bin/")}Server.dll\" --urls {url} --config \"{config}\"");
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                // Polls up to 100 times, 100 ms apart, until the server accepts a connection; a
                // refused connection surfaces from Wait as an AggregateException, while any HTTP
                // status, 404 included, ends the loop.
                using (var http = new HttpClient())
                    for (int i = 0; i < 100; i++)
                        try { http.GetAsync(url).Wait(); break; } catch (AggregateException) { Thread.Sleep(100); }
                // Set only once the server answers; WWW replaces the scheme and host of every
                // request with this address.
                Environment.SetEnvironmentVariable("GAME_SERVER", url);
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                Start(null);
                Solve(2);
                string screen = Play.Do("FinishPanel.OnNextClick");
                Assert.Contains("popup: RecomendationPopup", screen);
                Assert.Contains("Try it!", screen);
                Assert.Contains("Basic 3", Play.Do("RecomendationPopup.OpenGameUrl"));
                Assert.Contains("OpenURL: https://games.example/r", Host.Log);
                // Level 1-3 is also in aFSLN, yet its finish shows no recommendation and the one
                // AdMob ad of the test, so the recommendation took the place of the ad after 1-2.
                Solve(0);
                Assert.DoesNotContain("RecomendationPopup", Play.Do("FinishPanel.OnNextClick", "wait 1"));
                Assert.Single(Host.Log, l => l.StartsWith("AdMob: showing a full-screen ad after 1-3"));
                Assert.Empty(Host.Exceptions);
            }
            finally
            {
                // Culture, environment variable, server process and temp file are restored or
                // removed even when an assertion fails.
                CultureInfo.CurrentUICulture = culture;
                Environment.SetEnvironmentVariable("GAME_SERVER", old);
                server.Kill();
                server.WaitForExit();
                File.Delete(config);
            }
        }
    }
}
