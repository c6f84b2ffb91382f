/*
 * Tests hints, the shop and its purchases, offers and the master pack by driving the game with
 * Play commands and checking screen text, PlayerPrefs, the log and singletons. Do splits a
 * space-separated route constant and appends further commands, so ToDemo and ToShop prefix longer
 * sequences, and Count reads the hint counter as the game view shows it. FakeStore declines each
 * purchase unless PayNextPurchase was called first, which the unpaid and paid tests rely on. The
 * last test reaches the private ParceReceipt through reflection with one receipt per store.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>Hints, the shop and its purchases, offers, the master pack and its demo.</summary>
    public class HintsAndShopTests
    {
        /// <summary>
        /// Opening pack 3 shows MasterPackPopup, whose demo starts level 4-1.
        /// </summary>
        private const string ToDemo = "MainMenu.ShowPacks PackView[pack3].ShowPack MasterPackPopup.TryDemo";
        /// <summary>
        /// The first shop visit shows an OfferPopup, which Later dismisses.
        /// </summary>
        private const string ToShop = "MainMenu.ShowPacks PacksMenuView.ToShop OfferPopup.Later";
        private const string RequestError = "popup: PopUp\n  Something went wrong. Please try again later.";

        /// <summary>
        /// Each space ends a command, so a command with an argument such as "GameView.GamePause
        /// True" must go to Play.Do directly.
        /// </summary>
        private static string Do(string commands, params string[] more) { return Play.Do(commands.Split(' ').Concat(more).ToArray()); }

        /// <summary>
        /// Reads the shown text, so unlimited hints appear as "∞" rather than a number.
        /// </summary>
        private static string Count { get { return Singleton<GameView>.inst.hintsCountText.text; } }

        [Fact]
        public void HintPutsTheTappedHexInPlaceAndTheLastOneLeadsToTheShop()
        {
            Play.StartWith("{ints:{hints:1}}");
            Assert.Contains("  Tap a hex to put it in place\n", Do(ToDemo, "GameView.OnHintPress"));
            var screen = Play.Do("BoardHex[2].OnClick", "wait 1");
            // The hex tapped in cell 2 ends up fixed in cell 14, its solution cell.
            Assert.Contains("[14] RotateAndMove turn Top fixed  BottomRight:Purpur Bottom:Black BottomLeft:Yellow TopLeft:Transparent", screen);
            Assert.DoesNotContain("Tap a hex", screen);
            Assert.Equal(0, PlayerPrefs.GetInt("hints", -1));
            Assert.Equal("0", Count);
            Assert.True(PlayerPrefs.HasKey("level_progress_MD1"));
            // With no hints left the hint button opens the shop, whose first line is the count 0.
            Assert.StartsWith("view: ShopView\n  0\n", Play.Do("GameView.OnHintPress"));
        }

        [Fact]
        public void BossLevelSpendsItsOwnHintsAndKeepsItsButtonAtZero()
        {
            // Levels 1-1 to 1-4 completed open the boss level 1-5; its own hint count shows 1
            // while the global count is 0.
            Play.StartWith("{ints:{hints:0,'level_completed_1-1':1,'level_completed_1-2':1,'level_completed_1-3':1,'level_completed_1-4':1}}");
            Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack", "PopUp.CancelPress", "LevelView[1-5].PlayLevel", "BossStartPopup.Play");
            Assert.Equal("1", Count);
            Assert.Contains("[0] NoRotate turn Top fixed", Play.Do("GameView.OnHintPress", "BoardHex[0].OnClick"));
            Assert.Equal("0", Count);
            // The boss spends its own counter, boss_hints_left_N5, down to 0 and leaves the global
            // hints at 0.
            Assert.Equal(0, PlayerPrefs.GetInt("boss_hints_left_N5", -1));
            Assert.Equal(0, PlayerPrefs.GetInt("hints", -1));
            // At zero the boss level's hint button neither opens the shop nor enters hint mode.
            var screen = Play.Do("GameView.OnHintPress");
            Assert.StartsWith("view: GameView", screen);
            Assert.DoesNotContain("Tap a hex", screen);
            // A progress reset gives the boss mode its one hint back.
            Singleton<PlayerProgressManager>.inst.ResetProgress();
            Assert.Equal(1, Singleton<PlayerProgressManager>.inst.GetHintsAvalibleGameMode());
        }

        [Fact]
        public void HintsTurnMoveAndFixHexesAsTheSolutionSays()
        {
            Play.Start();
            Do(ToDemo);
            // Starting from 5 hints, cells 1, 9 and 0 spend one each and the repeated 9 spends
            // nothing, leaving 5 - 3 = 2.
            foreach (int cell in new[] { 1, 9, 0, 9 })
                Play.Do("GameView.OnHintPress", "BoardHex[" + cell + "].OnClick");
            var screen = Play.Do("wait 1");
            Assert.Contains("[1] RotateNoMove turn Top fixed  Top:Purpur TopRight:Green BottomRight:Red", screen);
            Assert.Contains("[9] NoRotate turn Top fixed  Top:Black TopRight:Yellow", screen);
            Assert.Contains("[15] NoRotate turn Top fixed  BottomRight:Black TopLeft:Black", screen);
            Assert.Contains("[0] NoRotate turn Top  BottomRight:Orange", screen);
            // the fixed hex tapped again spends nothing and ends hint mode
            Assert.Equal(2, PlayerPrefs.GetInt("hints"));
            Assert.False(Singleton<GameView>.inst.hintMode);
        }

        [Fact]
        public void ShopOpensOnlyOnlineWithTheCountPackSizesAndTheStorePrices()
        {
            Scene.Load();
            // Reachability is switched off before the first frame runs, so the shop is first tried
            // offline.
            Application.internetReachability = NetworkReachability.NotReachable;
            Host.Frame();
            Assert.Contains("popup: PopUp\n  No internet connection.", Play.Do("MainMenu.ShowPacks", "PacksMenuView.ToShop"));
            Play.Do("PopUp.OkPress");
            // The offline attempt leaves the store uninitialized; the shop opens after
            // reachability returns.
            Assert.False(Singleton<InAppController>.inst.IsInitialized);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            var shop = Play.Do("PacksMenuView.ToShop", "OfferPopup.Later");
            // Prices are read from FakeStore's catalogue under the bundle id plus each suffix, in
            // the order the shop lists them.
            string[] prices = new[] { ".hints.pack1", ".hints.pack2", ".hints.pack3", ".hints.pack4", ".hints.unlimited_pack" }
                .Select(id => FakeStore.Catalogue[BuildConfigurator.Instance.GetBundleId() + id].price).ToArray();
            // After the count 5 come pack sizes 8, 20, 40 and 200 with their prices, three saving
            // lines, and then unlimited hints.
            Assert.StartsWith(string.Format("view: ShopView\n  5\n  Get hints\n  x8\n  {0}\n  x20\n  {1}\n  Save 15%\n  x40\n  {2}\n  Save 25%\n  x200\n  {3}\n  Save 55%\n  Unlimited hints\n  {4}\n", prices), shop);
            // The shop is also reachable from a pack's level list.
            Assert.StartsWith("view: ShopView", Play.Do("ShopView.Close", "PackView[pack1].ShowPack", "LevelsMenuView.ToShop"));
        }

        [Fact]
        public void UnpaidPurchasesEndInTheRequestErrorAndCreditNothing()
        {
            Play.Start();
            Do(ToShop);
            foreach (var buy in new[] { "BuyPack1", "BuyPack2", "BuyPack3", "BuyPack4", "BuyInfHints" })
            {
                Assert.Contains(RequestError, Play.Do("ShopView." + buy));
                Assert.StartsWith("view: ShopView\n  5\n", Play.Do("PopUp.OkPress"));
            }
            // Each of the five buttons must reach FakeStore and be declined, logging no
            // Game.Purchase event and never writing the hints key.
            Assert.Equal(5, Host.Log.Count(l => l.StartsWith("FakeStore") && l.EndsWith("PaymentDeclined")));
            Assert.DoesNotContain(Host.Log, l => l.Contains("Game.Purchase {"));
            Assert.False(PlayerPrefs.HasKey("hints"));
        }

        [Fact]
        public void PaidPurchasesCreditTheHintsAndAskForSync()
        {
            Play.Start();
            Do(ToShop);
            // Marks the log so only lines written by these purchases are checked.
            int mark = Host.Log.Count;
            FakeStore.PayNextPurchase();
            // Pack 2 adds 20 hints to the starting 5: 5 + 20 = 25.
            Assert.StartsWith("view: ShopView\n  25\n", Play.Do("ShopView.BuyPack2"));
            var log = Host.Log.Skip(mark).ToList();
            Assert.Contains(log, l => l.Contains("Game.Purchase {") && l.Contains("Product=HintsPack2"));
            Assert.Contains("HEXUS, Check login", log);
            FakeStore.PayNextPurchase();
            var screen = Play.Do("ShopView.BuyInfHints");
            // with unlimited hints the shop has nothing left to sell
            Assert.StartsWith("view: PacksMenuView", screen);
            Assert.DoesNotContain("ToShop", screen);
            // Using a hint with unlimited hints keeps the counter at "∞" and the stored value at
            // UnlimitedHintsNumber.
            Play.Do("PackView[pack1].ShowPack", "LevelView[1-2].PlayLevel", "GameView.OnHintPress", "BoardHex[0].OnClick");
            Assert.Equal("∞", Count);
            Assert.Equal(PlayerProgressManager.UnlimitedHintsNumber, PlayerPrefs.GetInt("hints"));
        }

        [Fact]
        public void RestoreFindsNothingUnpaidAndSaysSo()
        {
            Play.Start();
            Assert.Contains("popup: PopUp\n  Your purchases have been restored.", Do(ToShop, "ShopView.RestorePurchases"));
            Assert.StartsWith("view: ShopView\n  5\n", Play.Do("PopUp.OkPress"));
            var progress = Singleton<PlayerProgressManager>.inst;
            Assert.False(progress.IsUnlimitedHints || progress.IsMasterPackUnlocked || progress.IsRemovedAds);
        }

        [Fact]
        public void VideoHintCreditsItsHintsThenTheButtonShowsTheCooldown()
        {
            // Fixes Unity's random sequence so its draws repeat from run to run.
            UnityEngine.Random.InitState(6);
            // gVDelay 3600 in the saved config matches the 00:59 countdown checked below.
            Play.StartWith("{ints:{hints:0},strings:{server_config:'{gVDelay:3600}'}}");
            Assert.Contains("  +1 hints for a video\n  Watch\n", Do(ToDemo, "GameView.OnHintPress"));
            Assert.StartsWith("view: GameView", Play.Do("OfferPopup.Later", "ShopView.GetVideoHint"));
            Assert.Equal("1", Count);
            // Spends the credited hint, then presses hint at 0, which opens the shop showing the
            // timer instead of the video button.
            var shop = Play.Do("GameView.OnHintPress", "BoardHex[1].OnClick", "GameView.OnHintPress");
            Assert.Matches(@"view: ShopView\n  0\n(.*\n)*  00:59:\d\d\n", shop);
            Assert.DoesNotContain("GetVideoHint", shop);
        }

        [Fact]
        public void OfferPopupShowsTitlePriceAndSavingAndBuyEndsUnpaid()
        {
            Play.Start();
            // On the first shop visit the offer popup shows title, price and saving before the
            // shop.
            Assert.Contains("popup: OfferPopup\n  Special offer\n  Hints + no ads\n  $1.99\n  Save 35%\n", Play.Do("MainMenu.ShowPacks", "PacksMenuView.ToShop"));
            Assert.Contains(RequestError, Play.Do("OfferPopup.Buy"));
            Assert.Contains(Host.Log, l => l.EndsWith("PurchaseClick {Item=OfferPack1}"));
            Assert.False(Singleton<PlayerProgressManager>.inst.IsRemovedAds);
        }

        /// <summary>
        /// Rows give the offer each preference state leads to; removed ads alone leads to none, and
        /// the offer is opened from its own button when the packs menu shows one, else through the
        /// shop.
        /// </summary>
        [Theory]
        [InlineData("{ints:{removed_ads:1,master_pack_unlocked:1}}", "Unlimited hints\n  $15.99\n  Save 25%")]
        [InlineData("{ints:{removed_ads:1,'level_completed_2-9':1},strings:{server_config:\"{gSOLevel:'2-9'}\"}}", "Hints + Master pack\n  $2.99\n  Save 35%")]
        [InlineData("{ints:{hints:-999}}", "Master pack + no ads\n  $1.99\n  Save 30%")]
        [InlineData("{ints:{removed_ads:1}}", null)]
        public void OffersControllerPicksTheOfferItsRulesPick(string prefs, string offer)
        {
            Play.StartWith(prefs);
            var packs = Play.Do("MainMenu.ShowPacks");
            var screen = Play.Do(packs.Contains("PacksMenuView.OpenOffer") ? "PacksMenuView.OpenOffer" : "PacksMenuView.ToShop");
            if (offer == null)
                Assert.DoesNotContain("Offer", screen);
            else
                Assert.Contains("popup: OfferPopup\n  Special offer\n  " + offer + "\n", screen);
        }

        [Fact]
        public void MasterPackPopupPlaysTheDemoAndStaysLockedUnpaid()
        {
            Play.Start();
            Assert.Contains("popup: MasterPackPopup", Play.Do("MainMenu.ShowPacks", "PackView[pack3].ShowPack"));
            var screen = Play.Do("MasterPackPopup.TryDemo");
            Assert.StartsWith("view: GameView\n  Master\n", screen);
            Assert.DoesNotContain("MasterPackPopup", screen);
            Assert.Equal("4-1", Singleton<GameView>.inst.currentLevel.title);
            // A failed master pack purchase leaves the popup open with both of its buttons.
            Assert.Contains(RequestError, Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView", "PackView[pack3].ShowPack", "MasterPackPopup.BuyPack1"));
            Assert.Contains("buttons: MasterPackPopup.TryDemo  MasterPackPopup.BuyPack1", Play.Do("PopUp.OkPress"));
            Assert.Contains("PackView[pack3].ShowPack (locked)", Play.Do("MasterPackPopup.Close"));
            // only a paid purchase opens it
            FakeStore.PayNextPurchase();
            screen = Play.Do("PackView[pack3].ShowPack", "MasterPackPopup.BuyPack1");
            Assert.StartsWith("view: LevelsMenuView", screen);
            // The paid purchase opens the level list with level 3-1 open.
            Assert.Contains("LevelView[3-1].PlayLevel (open)", screen);
        }

        /// <summary>
        /// Rows: Apple's payload is the receipt with no signature; Google Play splits json and
        /// signature; Amazon gives receiptId and userId; Tizen joins param1 to param5 with &amp;
        /// only when all five exist; bad JSON or an unknown store leaves both null.
        /// </summary>
        [Theory]
        [InlineData("AppleAppStore", "MIIbase64", "MIIbase64", null)]
        [InlineData("GooglePlay", "{json:'{\"orderId\":\"GPA.1\"}',signature:'c2ln'}", "{\"orderId\":\"GPA.1\"}", "c2ln")]
        [InlineData("AmazonApps", "{receiptId:'r1',userId:'u1'}", "r1", "u1")]
        [InlineData("TizenStore", "{json:{purchase_id:'p1',param1:'a',param2:'b',param3:'c',param4:'d',param5:'e'}}", "p1", "param1=a&param2=b&param3=c&param4=d&param5=e")]
        [InlineData("TizenStore", "{json:{purchase_id:'p1',param1:'a'}}", "p1", null)]
        [InlineData("TizenStore", "not json", null, null)]
        [InlineData("fake", "any", null, null)]
        public void ReceiptIsReadAsEachStoreWritesIt(string store, string payload, string receipt, string signature)
        {
            // ParceReceipt writes the receipt and signature into its two out parameters, read back
            // from args[1] and args[2] after Invoke.
            var parse = typeof(InAppController).GetMethod("ParceReceipt", BindingFlags.NonPublic | BindingFlags.Instance);
            var args = new object[] { JsonConvert.SerializeObject(new { Store = store, TransactionID = "t1", Payload = payload }), null, null };
            parse.Invoke(new InAppController(), args);
            Assert.Equal(new[] { receipt, signature }, new[] { args[1], args[2] });
        }
    }
}
