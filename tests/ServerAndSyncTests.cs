// The game against the server stand-in (stubs/server), started once on a free local port: server
// config and its fallbacks, progress sync between two devices, A/B tests, first launch, transfer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using BlowFishCS;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the server as a child dotnet process for the whole test class; tests read Url and
    /// Config and rewrite ConfigFile to change what the server hands out.
    /// </summary>
    public sealed class GameServer : IDisposable
    {
        /// <summary>
        /// A single client serves the startup polling, Get and Progress.
        /// </summary>
        public static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Each instance gets its own loopback port and temp config file; Config keeps the unedited
        /// text so tests can restore it or build edited copies from it.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort(), ConfigFile = Path.GetTempFileName(), Config;
        private readonly Process process;

        public GameServer()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Goes up four folders from the test binaries and mirrors their last two folder names,
            // so with a base directory of tests/bin/Debug/X the server is looked for in
            // stubs/server/bin/Debug/X.
            string bin = Path.Combine(dir.Parent.Parent.Parent.Parent.FullName, "stubs/server/bin", dir.Parent.Name, dir.Name);
            // The config is copied into the temp file, so test edits never touch the build output.
            Config = File.ReadAllText(Path.Combine(bin, "config.json"));
            File.WriteAllText(ConfigFile, Config);
            process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(bin, "Server.dll"), "--urls", Url, "--config", ConfigFile }, RedirectStandardOutput = true });
            // Redirected output has to be read, or the pipe can fill and stall the server; the
            // empty handler just drains it.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Polls every 100 ms for at most 150 tries, about 15 seconds, until the records
            // endpoint answers; the loop ends then whether or not it did.
            for (int i = 0; i < 150 && Get("/services/ab_tests/records") == null; i++) System.Threading.Thread.Sleep(100);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port, which is read and then released; Device
            // also uses this to aim the game at a port with nothing listening.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public string Get(string path)
        {
            // .Result wraps any failure in AggregateException, so a refused connection or an error
            // status gives null, which the startup loop reads as not ready.
            try { return Http.GetStringAsync(Url + path).Result; } catch (AggregateException) { return null; }
        }

        /// <summary>The progress the server keeps for a sync id, asked for as the game asks.</summary>
        public JObject Progress(string user)
        {
            // The key is the lowercase hex SHA-1 of the sync id: a 32-character user id gives a
            // 40-character key.
            var bf = new BlowFish(Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(user))));
            var body = bf.Encrypt_ECB(Encoding.UTF8.GetBytes("{\"method\":\"download_hints\",\"syncInfoDO\":{\"d\":\"\"}}"));
            var answer = Http.PostAsync(Url + "/services/progress/reg_progress.php?app=hex.nd&synctype=FB&syncid=" + user, new ByteArrayContent(body)).Result;
            // The reply is decrypted with the same key, and only its syncProgressDO object is
            // returned.
            return (JObject)JObject.Parse(Encoding.UTF8.GetString(bf.Decrypt_ECB(answer.Content.ReadAsByteArrayAsync().Result)))["syncProgressDO"];
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and the wait makes sure it is gone before
            // the config file is deleted.
            process.Kill(true);
            process.WaitForExit();
            File.Delete(ConfigFile);
        }
    }

    /// <summary>
    /// xUnit shares one GameServer among all tests of this class; each test gets a new instance of
    /// this class, with its own user and files.
    /// </summary>
    public class ServerAndSyncTests : IClassFixture<GameServer>, IDisposable
    {
        private static readonly string[] Vars = { "GAME_SERVER", "GAME_PREFS", "GAME_FB_USER" };
        /// <summary>
        /// The three variables Device sets are saved here and put back in Dispose, where a saved
        /// null removes the variable again.
        /// </summary>
        private readonly Dictionary<string, string> saved = Vars.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        private readonly List<string> files = new List<string>();
        private readonly GameServer server;
        /// <summary>
        /// A fresh 32-character hex id per test keeps each test's progress apart on the shared
        /// server.
        /// </summary>
        private readonly string user = Guid.NewGuid().ToString("N");

        public ServerAndSyncTests(GameServer server)
        {
            this.server = server;
            // Puts back the unedited config, so a config a previous test wrote does not carry
            // over.
            File.WriteAllText(server.ConfigFile, server.Config);
        }

        public void Dispose()
        {
            foreach (var v in saved) Environment.SetEnvironmentVariable(v.Key, v.Value);
            files.ForEach(File.Delete);
        }

        /// <summary>A new prefs file, holding these values when given.</summary>
        private string Prefs(string ints = null)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            files.Add(path);
            // Without ints no file is written, and the path names a device with no saved prefs;
            // with ints "\"hints\":9" the file holds {"ints":{"hints":9}}.
            if (ints != null) File.WriteAllText(path, "{\"ints\":{" + ints + "}}");
            return path;
        }

        /// <summary>Starts the game on a device: its prefs file, the server (or a dead port), the Facebook user.</summary>
        private string Device(string prefs, bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("GAME_PREFS", prefs);
            // With serverUp false the game gets a free local port with nothing on it, so every
            // request to it fails.
            Environment.SetEnvironmentVariable("GAME_SERVER", serverUp ? server.Url : "http://127.0.0.1:" + GameServer.FreePort());
            Environment.SetEnvironmentVariable("GAME_FB_USER", user);
            return Play.Start();
        }

        private static string SyncOn()
        {
            // Turning sync on first shows a popup with the log-in question; OK confirms it and the
            // settings are left for the main menu.
            Assert.Contains("Log in to sync", Play.Do("MainMenu.ShowSettings", "SyncButton.OnMouseClick"));
            return Play.Do("PopUp.OkPress", "SettingsMenuView.ToMainMenu");
        }

        private string Config(params string[] pairs)
        {
            var config = JObject.Parse(server.Config);
            // Pairs alternate key and JSON value, so Config("aFSLN", "['1-2']") sets aFSLN to a
            // one-item array; Newtonsoft accepts the single quotes.
            for (int i = 0; i < pairs.Length; i += 2) config[pairs[i]] = JToken.Parse(pairs[i + 1]);
            return config.ToString();
        }

        [Fact]
        public void ServerConfigComesFromTheServerElseTheSavedCopyElseTheDefaults()
        {
            File.WriteAllText(server.ConfigFile, Config("aFSLN", "['1-2']", "aFSAc", "1", "aFSCc", "0", "rEn", "false"));
            string prefs = Prefs();
            // The edited config is written before the start, and the game's copy from the server
            // holds aFSLN ["1-2"], which is also saved under server_config.
            Device(prefs);
            Assert.Equal(new[] { "1-2" }, ServerConfig.inst.Config.aFSLN);
            Assert.Contains("1-2", PlayerPrefs.GetString("server_config"));
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel", "drag 0 2", "FinishPanel.OnNextClick");
            Assert.Contains("AdMob: showing a full-screen ad after 1-2", Host.Log);
            Host.Quit();

            // Same prefs with the server down: the saved copy still gives aFSLN ["1-2"].
            Device(prefs, serverUp: false);
            Assert.True(ServerConfig.inst.ConfigUpdated);
            Assert.Equal(new[] { "1-2" }, ServerConfig.inst.Config.aFSLN);
            // Fresh prefs with the server down leave only the defaults, with aFSAc 100 and 1-10 in
            // aFSLN; ConfigUpdated is true in both fallback cases.
            Device(Prefs(), serverUp: false);
            Assert.True(ServerConfig.inst.ConfigUpdated);
            Assert.Equal(100, ServerConfig.inst.Config.aFSAc);
            Assert.Contains("1-10", ServerConfig.inst.Config.aFSLN);
        }

        [Fact]
        public void SyncButtonLogsInThenLevelsAndHintsPastTheDeltaAreSent()
        {
            Device(Prefs());
            SyncOn();
            Assert.Contains("Facebook: logged in as " + user + " with public_profile", Host.Log);
            // Turning sync on puts 5 hints on the server for this user.
            Assert.Equal(5, (int)server.Progress(user)["hints"]);
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel", "drag 0 2");
            Assert.Equal(new[] { "1-2" }, server.Progress(user)["completedLevels"].ToObject<string[]>());

            Play.Do("FinishPanel.OnNextClick", "GameView.OnHintPress", "BoardHex[0].OnClick", "GameView.GamePause True");
            // One hint used and a pause leave the server at 5; after a second hint it holds 3,
            // that is 5 - 2, and hints_delta is back to 0.
            Assert.Equal(5, (int)server.Progress(user)["hints"]);
            Play.Do("GamePausePanel.ContinuePlay", "GameView.OnHintPress", "BoardHex[3].OnClick", "GameView.GamePause True");
            Assert.Equal(3, (int)server.Progress(user)["hints"]);
            Assert.Equal(0, PlayerPrefs.GetInt("hints_delta"));
        }

        [Fact]
        public void SecondDeviceReceivesTheFirstDevicesProgressAndSendsItsOwn()
        {
            // The first device holds 1-1, tr1, 12 hints and a circle best of 40; syncing it puts
            // that on the server.
            Device(Prefs("\"level_completed_1-1\":1,\"treasure_unlocked_tr1\":1,\"hints\":12,\"treasury_opened\":1,\"circle_best_score\":40"));
            SyncOn();
            // The second device holds 1-2, 5 hints with a delta of 2, and a circle best of 70.
            Device(Prefs("\"level_completed_1-2\":1,\"hints\":5,\"hints_delta\":2,\"circle_best_score\":70"));
            string levels = SyncOn() + Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack");
            Assert.Contains("LevelView[1-1].PlayLevel (done)  LevelView[1-2].PlayLevel (done)", levels);
            Assert.True(TreasuryController.inst.FindTreasureById("tr1").Unlocked);
            // After sync both levels are done, hints are 14 (the server's 12 plus the delta of 2)
            // and the circle best is 70, the larger of 40 and 70; the server stores the same.
            Assert.Equal(new[] { 14, 1, 70 }, new[] { "hints", "treasury_opened", "circle_best_score" }.Select(k => PlayerPrefs.GetInt(k)));
            var stored = server.Progress(user);
            Assert.Equal(new[] { "1-1", "1-2" }, stored["completedLevels"].ToObject<string[]>());
            Assert.Equal(new[] { 14L, 70L }, new[] { "hints", "circleBestScores" }.Select(k => (long)stored[k]));
        }

        [Fact]
        public void ResetWithRemoveResetsTheOtherDeviceOnItsNextFullSync()
        {
            string first = Prefs("\"level_completed_1-1\":1");
            Device(first);
            SyncOn();
            Host.Quit();
            Device(Prefs("\"level_completed_1-2\":1"));
            SyncOn();
            // Reset with sync on asks a further question; cancelling it still empties the
            // completed levels on the server.
            Assert.Contains("Turn sync off, or also reset", Play.Do("MainMenu.ShowSettings", "SettingsMenuView.ResetGame", "PopUp.OkPress", "PopUp.OkPress"));
            Play.Do("PopUp.CancelPress");
            Assert.Empty(server.Progress(user)["completedLevels"]);

            // The first device starts again with its own prefs and loses 1-1 once the server's
            // empty list reaches it.
            Device(first);
            Assert.False(PlayerProgressManager.inst.IsLevelCompleted("1-1"));
        }

        [Fact]
        public void SyncWithTheServerDownFailsQuietly()
        {
            Device(Prefs("\"level_completed_1-1\":1,\"hints\":9"), serverUp: false);
            // A popup after opening the pack is dismissed, then 1-2 is won offline.
            string screen = SyncOn() + Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "PopUp.CancelPress", "LevelView[1-2].PlayLevel", "drag 0 2");
            Assert.DoesNotContain("Something went wrong", screen);
            // The failed download shows up only in the log, while local levels, the 9 hints and
            // the new win stay and no exception is thrown.
            Assert.Contains(Host.Log, l => l.StartsWith("HEXUS, Download progress, response error"));
            Assert.True(PlayerProgressManager.inst.IsLevelCompleted("1-1") && PlayerProgressManager.inst.IsLevelCompleted("1-2"));
            Assert.Equal(9, PlayerPrefs.GetInt("hints"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AbTestSegmentIsDrawnOnFirstLaunchRecordedAndKept()
        {
            File.WriteAllText(server.ConfigFile, Config("abA", "['startHints_1','pack1Hints_3']"));
            string prefs = Prefs();
            // Seeding the engine's random generator makes the drawn segments the same on every
            // run.
            UnityEngine.Random.InitState(1);
            Device(prefs);
            string shop = Play.Do("MainMenu.ShowPacks", "PacksMenuView.ToShop");
            Assert.Contains("  15\n", shop);
            Assert.Contains("  x10\n", shop);
            string id = PlayerProgressManager.inst.UserId;
            Host.Quit();
            // A second start on the same prefs must show the same shop and 15 hints, not draw
            // again.
            Device(prefs);
            Assert.Contains("  x10\n", Play.Do("MainMenu.ShowPacks", "PacksMenuView.ToShop"));
            Assert.Equal(15, PlayerProgressManager.inst.GetHintsAvalible());
            // The server's records for this user hold segment 1 for both tests; sorting makes the
            // check ignore the order they arrived in.
            var records = JArray.Parse(server.Get("/services/ab_tests/records")).Where(r => (string)r["userid"] == id);
            Assert.Equal(new[] { "pack1Hints_3 1", "startHints_1 1" }, records.Select(r => r["testid"] + " " + r["seg"]).OrderBy(s => s));
        }

        [Fact]
        public void FirstLaunchIsTrueOnceAndItsDateIsKept()
        {
            string prefs = Prefs();
            Device(prefs);
            Assert.True(Bravinor.ConsoleUtils.inst.IsFirstLaunch);
            string date = PlayerPrefs.GetString("first_launch_date");
            Host.Quit();
            // A second start on the same prefs is not a first launch and keeps the saved date.
            Device(prefs);
            Assert.False(Bravinor.ConsoleUtils.inst.IsFirstLaunch);
            Assert.Equal(date, PlayerPrefs.GetString("first_launch_date"));
        }

        [Fact]
        public void TransferAppliesTheProgressAnEarlierVersionLeftAndNothingWithout()
        {
            UnityEngine.Random.InitState(1);
            // Prefs from the earlier format: pack1 at 6 and pack2 at 2; the random seed makes the
            // drawn granny_progress value repeat across runs.
            Device(Prefs("\"pack_progress_pack1\":6,\"pack_progress_pack2\":2"));
            Assert.Contains("Analytics [Flurry, Google, Unity] Game.ProgressTransferred", Host.Log);
            string levels = Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "PopUp.CancelPress");
            // pack_progress_pack1 6 becomes levels 1-1 to 1-6 done and 1-7 open, pack2 2 marks 2-2
            // done, and the old key is removed.
            Assert.Contains("LevelView[1-6].PlayLevel (done)  LevelView[1-7].PlayLevel (open)", levels);
            Assert.True(TreasuryController.inst.FindTreasureById("tr1").Unlocked);
            Assert.True(PlayerProgressManager.inst.IsLevelCompleted("2-2") && !PlayerPrefs.HasKey("pack_progress_pack1"));
            Assert.InRange(PlayerPrefs.GetInt("granny_progress_lev_pack1"), 3, 9);
            // Fresh prefs have nothing to transfer: no event is logged and no level is done.
            Device(Prefs());
            Assert.DoesNotContain(Host.Log, l => l.Contains("ProgressTransferred"));
            Assert.Equal(0, PlayerProgressManager.inst.CompletedLevelsCount);
        }
    }
}
