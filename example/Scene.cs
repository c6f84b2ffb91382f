// The host's part: the scene a Unity editor would hold, built in code. One object for each
// controller, view and popup, their serialized fields (child objects with their UI components,
// blank placeholder art), the prefabs the code instantiates, and each button wired to its handler.
// Views and popups start inactive, as in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds in order: controllers first, then views, then popups. Later steps read what earlier
    /// ones made, such as OffersController at the end of BuildViews and the pack views in
    /// BuildPopups.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Shared by every Font field that Make fills; replaced on each Load.
        /// </summary>
        private static Font font;
        /// <summary>
        /// The first values of the game's static fields, recorded on the first Load and kept across
        /// later ones.
        /// </summary>
        private static Dictionary<FieldInfo, object> statics;

        /// <summary>Throws any earlier scene away, builds the scene and awakes it.</summary>
        public static void Load()
        {
            // The host and the statics are reset before BeginScene, so nothing from the previous
            // run is mixed into the objects created up to EndScene.
            Host.Reset();
            ResetStatics();
            Host.BeginScene();
            font = new Font("Default");
            BuildControllers();
            // The canvas follows the controllers. Popups are built after views, so they are later
            // siblings and, by Commands' draw order, lie over the views.
            var canvas = Obj("Canvas", null);
            canvas.AddComponent<Canvas>();
            BuildViews(canvas.transform);
            BuildPopups(canvas.transform);
            Host.EndScene();
        }

        /// <summary>Each start is a new app run: the game's static fields get their first values back.</summary>
        private static void ResetStatics()
        {
            // Covers every type in the game's assembly. Open generic types are skipped because
            // their static fields cannot be read without type arguments. Constants and readonly
            // fields are not reset.
            var fields = typeof(GameView).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly);
            // The first call records the values as they stand before any scene is built; later
            // calls write them back. A field that held an object gets that same object back, not a
            // new one.
            if (statics == null) statics = fields.ToDictionary(f => f, f => f.GetValue(null));
            else foreach (var s in statics) s.Key.SetValue(null, s.Value);
        }

        private static void BuildControllers()
        {
            // Each controller gets its own root object, named after its type and with no parent.
            Add<Bravinor.ConsoleUtils>(Obj("ConsoleUtils", null));
            var settings = Add<BuildTypeSettings>(Obj("BuildTypeSettings", null));
            // Set before EndScene, so start-up code reads these values rather than defaults.
            settings.AdvancedLastLevel = "2-9";
            settings.MasterLastLevel = "3-9";
            settings.TestButtonEnabled = true;
            // Program rejects an unknown GAME_BUILD before starting. From any other caller, an
            // unknown name makes Enum.Parse throw ArgumentException.
            string build = Environment.GetEnvironmentVariable("GAME_BUILD");
            if (!string.IsNullOrEmpty(build))
            {
                settings.BuildType = (BuildConfigurator.BuildType)Enum.Parse(typeof(BuildConfigurator.BuildType), build);
                // OverridePlatfrom is set only when a build type is given.
                settings.OverridePlatfrom = true;
            }
            Add<Localization>(Obj("Localization", null));
            var app = Add<ApplicationController>(Obj("ApplicationController", null));
            app.jaFont = new Font("Japanese");
            Add<ViewManager>(Obj("ViewManager", null));
            Add<LevelSerialization>(Obj("LevelSerialization", null));
            Add<PlayerProgressManager>(Obj("PlayerProgressManager", null));
            var treasury = Add<TreasuryController>(Obj("TreasuryController", null));
            // Seventeen sprites of each kind, the same count as the treasure buttons and tints
            // made in BuildTreasuryView.
            treasury.treasureSprites = Enumerable.Range(1, 17).Select(i => Blank("treasure" + i)).ToArray();
            treasury.treasureBigSprites = Enumerable.Range(1, 17).Select(i => Blank("treasureBig" + i)).ToArray();
            var audio = Add<AudioController>(Obj("AudioController", null));
            // One clip per SoundType name, in the order Enum.GetNames returns them.
            audio.sounds = Enum.GetNames(typeof(SoundType)).Select(n => new AudioClip(n)).ToArray();
            audio.musicSource.clip = new AudioClip("Music");
            // These components need nothing beyond the fields Fill gives them, so each is added by
            // type and filled.
            foreach (var type in new[] {
                typeof(AnalyticsController), typeof(ServerConfig), typeof(InAppController), typeof(AdsController),
                typeof(OffersController), typeof(ABTestsController), typeof(FacebookStateManager), typeof(VKStateManager),
                typeof(SyncController), typeof(NotificationController), typeof(ScreenshotMaker), typeof(TransferProgressFlow),
                typeof(GameManager) })
                Fill(Obj(type.Name, null).AddComponent(type));

            var granny = Add<GrannyController>(Obj("GrannyController", null));
            granny.grannyPrefabUp = GrannyPrefab("GrannyUp");
            granny.grannyPrefabDown = GrannyPrefab("GrannyDown");

            var pool = Add<ObjectsPool>(Obj("ObjectsPool", null));
            // A single pool, "Levels", whose prefab is the level button.
            pool.pools = new[] { new ObjectsPool.Pool { name = "Levels", prefab = LevelViewPrefab() } };
        }

        private static void BuildViews(Transform canvas)
        {
            // View<T> makes an inactive object named after T under the canvas and fills its
            // fields.
            var mainMenu = View<MainMenu>(canvas);
            // Fill has already made playBtn as a child object with a UI component, and a Button is
            // added onto it here so the tap has a target.
            Wire(mainMenu.playBtn.gameObject.AddComponent<Button>(), mainMenu, "ShowPacks");
            Btn(mainMenu, "settingsBtn", "ShowSettings");
            Wire(mainMenu.treasuryBtn.gameObject.AddComponent<Button>(), mainMenu, "ShowTreasury");
            // Makes a new child button named "button" inside testWindowBtn.
            Btn(mainMenu.testWindowBtn.transform, "button", mainMenu, "ShowTestWindow");
            Btn(mainMenu.socialBlockGO.transform, "fbBtn", mainMenu, "GoToFacebook");
            Btn(mainMenu.socialBlockGO.transform, "twBtn", mainMenu, "GoToTwitter");
            // Moved under the social block, so it is shown and hidden with the block.
            mainMenu.vkBtn.transform.SetParent(mainMenu.socialBlockGO.transform);
            Wire(mainMenu.vkBtn, mainMenu, "GoToVk");
            mainMenu.shineImgs = new[] { Ui<Image>("shine1", mainMenu.transform), Ui<Image>("shine2", mainMenu.transform) };
            var title = Ui<Image>("title", mainMenu.transform);
            title.rectTransform.sizeDelta = new Vector2(1080, 300);
            // Passing false keeps the local position and size as they were, not the world ones.
            mainMenu.titleHighlight.transform.SetParent(title.transform, false);

            var packs = View<PacksMenuView>(canvas);
            packs.background.sizeDelta = new Vector2(1080, 1920);
            // The three ids become the keys Commands uses, as in "PackView[pack2].ShowPack".
            packs.packs = new[] { "pack1", "pack2", "pack3" }.Select(id => PackView(packs.transform, id)).ToArray();
            Wire(packs.storeBtn, packs, "ToShop");
            Wire(packs.offerBtn, packs, "OpenOffer");
            Btn(packs, "backBtn", "ToMainMenu");
            packs.gameObject.AddComponent<TextEqualer>().texts = packs.packs.Select(p => p.packName).ToArray();

            var levels = View<LevelsMenuView>(canvas);
            levels.gameObject.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(1080, 1920);
            Wire(levels.storeBtn, levels, "ToShop");
            Wire(levels.offerBtn, levels, "OpenOffer");
            Btn(levels, "backBtn", "ToPacks");

            BuildGameView(canvas);

            var settings = View<SettingsMenuView>(canvas);
            // The toggle objects become children of their blocks, so each block's text and toggle
            // are described together.
            Toggle<SyncButton>(settings.syncBlock.transform);
            Toggle<NotificationsButton>(settings.notificationBlock.transform);
            settings.syncText.transform.SetParent(settings.syncBlock.transform);
            settings.notificationsText.transform.SetParent(settings.notificationBlock.transform);
            Toggle<SoundButton>(settings.transform);
            Toggle<MusicButton>(settings.transform);
            Wire(settings.authorsText.gameObject.AddComponent<Button>(), settings, "ShowAuthors");
            Wire(settings.resetText.gameObject.AddComponent<Button>(), settings, "ResetGame");
            Wire(settings.rateText.gameObject.AddComponent<Button>(), settings, "RateGame");
            Btn(settings, "backBtn", "ToMainMenu");

            var authors = View<AuthorsView>(canvas);
            Btn(authors, "backBtn", "ToSettings");

            BuildTreasuryView(canvas);

            var shop = View<ShopView>(canvas);
            Wire(shop.Pack1Button, shop, "BuyPack1");
            Wire(shop.Pack2Button, shop, "BuyPack2");
            Wire(shop.Pack3Button, shop, "BuyPack3");
            Wire(shop.Pack4Button, shop, "BuyPack4");
            Wire(shop.InfHintsButon, shop, "BuyInfHints");
            Wire(shop.videoHintBtn, shop, "GetVideoHint");
            shop.videoHintText.transform.SetParent(shop.videoHintBtn.transform);
            shop.videoHintTimer.transform.SetParent(shop.videoHintBtn.transform);
            Wire(shop.offerImage.gameObject.AddComponent<Button>(), shop, "OpenOffer");
            Wire(shop.resetPaymentsText.gameObject.AddComponent<Button>(), shop, "RestorePurchases");
            Btn(shop, "closeBtn", "Close");
            shop.contentGO.AddComponent<TextEqualer>().texts = new[] { shop.Pack1Cost, shop.Pack2Cost, shop.Pack3Cost, shop.Pack4Cost, shop.InfHintsCost };

            var test = View<TestWindowView>(canvas);
            Wire(test.offerBtn, test, "OpenOfferPopup");
            Wire(test.obossBtn, test, "OpenBossPopup");
            Wire(test.packUnavailBtn, test, "OpenPackUnavailablePopup");
            Wire(test.packAvailBtn, test, "OpenPackAvailablePopup");
            Wire(test.gameCompleteBtn, test, "OpenFinishGamePopup");
            Btn(test, "backBtn", "ToMainMenu");

            // OffersController exists already, because BuildControllers ran first.
            Singleton<OffersController>.inst.offerBtns = new[] { packs.offerBtn, levels.offerBtn };
        }

        private static void BuildGameView(Transform canvas)
        {
            // Built by hand rather than with View<T>. Board and panels are assigned before
            // Fill(game) below, and Fill keeps any field that is already set, so it makes only the
            // rest.
            var view = Obj("GameView", canvas, false);
            var game = view.AddComponent<GameView>();
            game.background = (RectTransform)Obj("background", view.transform).transform;
            game.background.sizeDelta = new Vector2(1080, 1920);

            var boardGo = Obj("GameBoard", view.transform);
            var board = boardGo.AddComponent<GameBoard>();
            // Set before Fill(board), so Fill leaves it alone.
            board.CellSocketPrefab = CellPrefab();
            Fill(board);
            board.background.rectTransform.sizeDelta = new Vector2(1000, 1000);
            game.board = board;

            game.pausePanel = Add<GamePausePanel>(Obj("GamePausePanel", view.transform, false));
            // Four buttons named handler plus "Btn", for example "ResetLevelBtn" wired to
            // ResetLevel.
            foreach (var handler in new[] { "ResetLevel", "GoToLevelListView", "ContinuePlay", "ShowTreasury" })
                Btn(game.pausePanel, handler + "Btn", handler);

            var finish = Obj("FinishPanel", view.transform, false).AddComponent<FinishPanel>();
            // Assigned before Fill(finish), so the tutorial is an inactive child of the panel and
            // not a fresh active object.
            finish.tutorial = Obj("tutorial", finish.transform, false);
            Fill(finish);
            Wire(finish.NextGameBtn, finish, "OnNextClick");
            Wire(finish.MenuBtn, finish, "OnMenuClick");
            Wire(finish.ShareSuccessPanel.gameObject.AddComponent<Button>(), finish, "Share");
            Wire(finish.TreasuryPanel.gameObject.AddComponent<Button>(), finish, "ShowTreasury");
            Wire(finish.tutorial.AddComponent<Button>(), finish, "CloseTreasureTutorial");
            finish.tutArrow.transform.SetParent(finish.tutorial.transform);
            finish.prizeImage.gameObject.SetActive(false);
            finish.prizeShine.gameObject.SetActive(false);
            finish.treasuryShine.gameObject.SetActive(false);
            game.finishPanel = finish;

            game.educationPanel = Add<EducationPanel>(Obj("EducationPanel", view.transform, false));
            Fill(game);
            // Disabled text is skipped by Commands.Screen, so the hint text is not printed until
            // code enables it.
            game.hintText.enabled = false;
            Wire(game.hintBtn, game, "OnHintPress");
            // The pause handler is called with the argument true.
            Btn(game, "pauseBtn", "GamePause", true);
        }

        private static void BuildTreasuryView(Transform canvas)
        {
            var view = Obj("TreasuryView", canvas, false);
            var treasury = view.AddComponent<TreasuryView>();
            // Placed under the view's parent, the canvas, so its active state does not follow the
            // treasury view's.
            treasury.circleContainer = Obj("circleContainer", view.transform.parent, false);
            Fill(treasury);
            // Buttons tr1 to tr17, each wired with its own name as argument and each holding a
            // "tint" image as its first child, which Commands.State reads.
            treasury.treasureImageTints = Enumerable.Range(1, 17).Select(i =>
            {
                var image = Ui<Image>("tr" + i, treasury.imagesContainer.transform);
                Wire(image.gameObject.AddComponent<Button>(), treasury, "ClickTreasure", "tr" + i);
                return Ui<Image>("tint", image.transform);
            }).ToArray();
            Wire(treasury.shareButton, treasury, "Share");
            Btn(treasury, "backBtn", "ToMain");

            // CircleView and PostGame are siblings inside circleContainer; HUD sits inside
            // CircleView.
            var circle = Add<CircleView>(Obj("CircleView", treasury.circleContainer.transform, false));
            Add<HUD>(Obj("HUD", circle.transform));
            circle.postGame = Add<PostGame>(Obj("PostGame", treasury.circleContainer.transform));
            Btn(circle, "backBtn", "Back");
        }

        private static void BuildPopups(Transform canvas)
        {
            // The build order of the popups is their sibling order and so their drawing order.
            var input = View<InputPopUp>(canvas);
            Wire(input.okButton, input, "OkPress");
            Wire(input.cancelButton, input, "CancelPress");
            input.textEqualer.texts = new[] { input.okText, input.cancelText };

            var boss = View<BossStartPopup>(canvas);
            Wire(boss.playText.gameObject.AddComponent<Button>(), boss, "Play");
            Wire(boss.skipText.gameObject.AddComponent<Button>(), boss, "Skip");

            var packAvailable = View<PackAvaliblePopUp>(canvas);
            Wire(packAvailable.OkButton, packAvailable, "TryNow");
            Wire(packAvailable.CancelButton, packAvailable, "Later");
            Wire(packAvailable.SingleOkButton, packAvailable, "Back");
            packAvailable.OkText.transform.SetParent(packAvailable.OkButton.transform);
            packAvailable.CancelText.transform.SetParent(packAvailable.CancelButton.transform);
            packAvailable.SingleOkText.transform.SetParent(packAvailable.SingleOkButton.transform);
            packAvailable.textEqualer.texts = new[] { packAvailable.OkText, packAvailable.CancelText };

            var master = Obj("MasterPackPopup", canvas, false).AddComponent<MasterPackPopup>();
            // Reads the third pack view made in BuildViews, so the views must be built before the
            // popups.
            master.MasterPackView = Singleton<PacksMenuView>.inst.packs[2];
            Fill(master);
            Wire(master.DemoText.gameObject.AddComponent<Button>(), master, "TryDemo");
            Wire(master.UnlockText.gameObject.AddComponent<Button>(), master, "BuyPack1");
            Btn(master, "closeBtn", "Close");

            var offer = View<OfferPopup>(canvas);
            Wire(offer.buyText.gameObject.AddComponent<Button>(), offer, "Buy");
            Wire(offer.laterText.gameObject.AddComponent<Button>(), offer, "Later");

            var share = View<SharePopUp>(canvas);
            WireShare(share, share.fbButton, share.twButton, share.vkButton, share.inButton);
            Btn(share, "closeBtn", "Close");

            var finishGame = View<FinishGamePopup>(canvas);
            // The four share buttons are moved into shareBlock, so they are shown and hidden with
            // it.
            foreach (var b in new[] { finishGame.fbButton, finishGame.twButton, finishGame.vkButton, finishGame.inButton })
                b.transform.SetParent(finishGame.shareBlock.transform);
            WireShare(finishGame, finishGame.fbButton, finishGame.twButton, finishGame.vkButton, finishGame.inButton);
            Btn(finishGame, "closeBtn", "Back");

            var info = Obj("TreasureInfoPopup", canvas, false);
            // RubDetector is added before the popup component, so it is already on the object when
            // that component is added.
            info.AddComponent<RubDetector>();
            Btn(Add<TreasureInfoPopup>(info), "closeBtn", "Close");

            var received = View<TreasureRecievedPopup>(canvas);
            Wire(received.closeText.gameObject.AddComponent<Button>(), received, "Close");
            Wire(received.treasuryText.gameObject.AddComponent<Button>(), received, "ToTreasury");

            var recommendation = View<RecomendationPopup>(canvas);
            Wire(recommendation.okText.gameObject.AddComponent<Button>(), recommendation, "OpenGameUrl");
            Wire(recommendation.cancelText.gameObject.AddComponent<Button>(), recommendation, "Close");

            // the general message popup lies over the others: the code opens it over them
            var popUp = View<PopUp>(canvas);
            Wire(popUp.okButton, popUp, "OkPress");
            Wire(popUp.cancelButton, popUp, "CancelPress");
            popUp.okText.transform.SetParent(popUp.okButton.transform);
            popUp.cancelText.transform.SetParent(popUp.cancelButton.transform);
            popUp.textEqualer.texts = new[] { popUp.okText, popUp.cancelText };
        }

        private static void WireShare(Object target, Button fb, Button tw, Button vk, Button ig)
        {
            Wire(fb, target, "ShareFB");
            Wire(tw, target, "ShareTW");
            Wire(vk, target, "ShareVK");
            Wire(ig, target, "ShareIN");
        }

        private static PackView PackView(Transform parent, string packId)
        {
            var go = Obj("PackView " + packId, parent);
            var pack = go.AddComponent<PackView>();
            pack.packId = packId;
            Fill(pack);
            pack.background.rectTransform.sizeDelta = new Vector2(900, 500);
            // Tapping the pack's background calls ShowPack.
            Wire(pack.background.gameObject.AddComponent<Button>(), pack, "ShowPack");
            return pack;
        }

        private static void Toggle<T>(Transform parent) where T : ToggleButton
        {
            var toggle = Add<T>(Obj(typeof(T).Name, parent));
            // A Button added on the toggle itself calls its OnMouseClick.
            Wire(toggle.gameObject.AddComponent<Button>(), toggle, "OnMouseClick");
        }

        /// <summary>A board cell: the socket with its hex, the hex's six edge lines and highlight.</summary>
        private static GameObject CellPrefab()
        {
            // Prefab roots have no parent; Host.MakePrefab is called only once the whole tree is
            // built.
            var cellGo = Obj("CellSocket", null);
            var cell = cellGo.AddComponent<BoardCell>();
            cell.background = cellGo.AddComponent<Image>();
            cell.background.sprite = Blank("cell", 100, 87);
            var hexGo = Obj("Hex", cellGo.transform);
            var hex = hexGo.AddComponent<BoardHex>();
            hex.background = hexGo.AddComponent<Image>();
            hexGo.AddComponent<CanvasGroup>();
            Wire(hexGo.AddComponent<Button>(), hex, "OnClick");
            // One Image child per LineDirectionType name, stored in the BoardHex field of the same
            // name. Each name needs a matching public field, or GetField returns null and the next
            // call throws.
            foreach (var side in Enum.GetNames(typeof(LineDirectionType)))
            {
                var line = Ui<Image>(side, hexGo.transform);
                // Each line gets a "light" child image.
                Ui<Image>("light", line.transform);
                typeof(BoardHex).GetField(side).SetValue(hex, line);
            }
            // Fill runs after the lines are set, so it keeps them and fills only the hex's other
            // fields.
            Fill(hex);
            cell.boardHex = hex;
            Host.MakePrefab(cellGo);
            return cellGo;
        }

        private static GameObject LevelViewPrefab()
        {
            var go = Obj("LevelView", null);
            var level = go.AddComponent<LevelView>();
            level.background = go.AddComponent<Image>();
            Fill(level);
            // The whole level button calls PlayLevel; Commands tells level buttons apart by title.
            Wire(go.AddComponent<Button>(), level, "PlayLevel");
            Host.MakePrefab(go);
            return go;
        }

        private static GameObject GrannyPrefab(string name)
        {
            var go = Obj(name, null);
            var granny = go.AddComponent<GrannyPrefab>();
            // The popup is an inactive child of the granny prefab, closed by a button on its
            // cross.
            granny.popup = Add<GrannyPopup>(Obj("GrannyPopup", go.transform, false));
            Wire(granny.popup.cross.gameObject.AddComponent<Button>(), granny.popup, "Close");
            Fill(granny);
            Wire(go.AddComponent<Button>(), granny, "OnClick");
            Host.MakePrefab(go);
            return go;
        }

        private static T View<T>(Transform canvas) where T : MonoBehaviour
        {
            return Add<T>(Obj(typeof(T).Name, canvas, false));
        }

        private static T Add<T>(GameObject go) where T : Component
        {
            // Fill runs after AddComponent, so it fills only the fields still empty after the
            // component is added.
            var c = go.AddComponent<T>();
            Fill(c);
            return c;
        }

        /// <summary>
        /// Gives each of the script's empty serialized fields of a UI type what the editor would
        /// hold: a child object of that name with the component, a blank sprite, the font.
        /// </summary>
        private static void Fill(Component c)
        {
            // Public instance fields, inherited ones included.
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only fields declared by the game's own types are filled; fields declared by
                // Unity's base classes are skipped.
                if (f.DeclaringType.Assembly != typeof(GameView).Assembly) continue;
                var current = f.GetValue(c);
                // A Unity object that has been destroyed compares equal to null through Unity's
                // overloaded operator, so such a field is treated as empty and gets a new value.
                if (current != null && !(current is Object o && o == null)) continue;
                var value = Make(f.FieldType, f.Name, c.transform);
                // Make returns null for types it does not handle, such as strings, numbers and
                // game classes, and those fields keep their values.
                if (value != null) f.SetValue(c, value);
            }
        }

        private static object Make(Type type, string name, Transform parent)
        {
            // The specific types are tested before the general UnityEngine case, so buttons get a
            // label and input fields get a text child.
            if (type == typeof(Sprite)) return Blank(name);
            if (type == typeof(Font)) return font;
            if (type == typeof(GameObject)) return Obj(name, parent);
            if (type == typeof(RectTransform)) return Obj(name, parent).transform;
            if (type == typeof(Button)) return Button(name, parent);
            // Added to the owner's own object rather than to a new child.
            if (type == typeof(TextEqualer)) return parent.gameObject.AddComponent<TextEqualer>();
            if (type == typeof(InputField))
            {
                var input = Ui<InputField>(name, parent);
                input.textComponent = Ui<Text>("text", input.transform);
                return input;
            }
            // Any other component type from a UnityEngine namespace, UnityEngine.UI included, gets
            // a new child named after the field.
            if (typeof(Component).IsAssignableFrom(type) && type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
                return Obj(name, parent).AddComponent(type);
            return null;
        }

        private static Button Button(string name, Transform parent)
        {
            // A button is an Image with a "label" Text child, with the Button on the image's
            // object.
            var image = Ui<Image>(name, parent);
            Ui<Text>("label", image.transform);
            return image.gameObject.AddComponent<Button>();
        }

        private static void Btn(Component target, string name, string handler, object argument = null)
        {
            Btn(target.transform, name, target, handler, argument);
        }

        private static void Btn(Transform parent, string name, Object target, string handler, object argument = null)
        {
            Wire(Button(name, parent), target, handler, argument);
        }

        private static void Wire(Button button, Object target, string handler, object argument = null)
        {
            // Persistent listeners are the only ones Commands can read back through
            // GetPersistentTarget, GetPersistentMethodName and GetPersistentArgument.
            button.onClick.AddPersistentListener(target, handler, argument);
        }

        private static T Ui<T>(string name, Transform parent) where T : Component
        {
            return Obj(name, parent).AddComponent<T>();
        }

        private static GameObject Obj(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            // Parenting with false keeps the local transform. The active state is set after
            // parenting, so an inactive object stays inactive under any parent.
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        private static Sprite Blank(string name, int width = 64, int height = 64)
        {
            // The sprite covers the whole texture with its pivot at the centre; the default size
            // is 64 by 64.
            var sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
