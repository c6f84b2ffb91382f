// The host's part: turns typed commands into the taps, drags, keys and app events a player or the
// OS would deliver, and prints the screen as text (see README, "Playing").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Every public entry point looks up the live objects afresh on each call and caches nothing,
    /// so it keeps working after Start rebuilds the scene.
    /// </summary>
    public static class Commands
    {
        /// <summary>Game time each command lets pass, so that turns and slides have ended.</summary>
        public const float Settle = 0.5f;

        /// <summary>
        /// Loads the scene and starts the game as the player does: first frame, then focus. A test may
        /// change the scene's values in between, as the editor would before a build.
        /// </summary>
        public static void Start(Action beforeStart = null)
        {
            // Scene.Load resets the host and the game's static fields before building, so a second
            // Start begins a new run instead of adding to the old scene.
            Scene.Load();
            // Runs after the scene is built and awake but before the first frame, so values a test
            // changes here are the ones start-up code reads.
            beforeStart?.Invoke();
            // The first frame comes before focus, the order in which the app sees them at launch.
            Host.Frame();
            Host.Focus();
            // Lets the opening transitions finish before the caller first prints the screen.
            Host.Run(Settle);
        }

        /// <summary>Carries out one command line and answers what happened (empty when it went through).</summary>
        public static string Run(string line)
        {
            // A null separator array splits on any whitespace, and empty entries are dropped, so "
            // wait   2 " gives the two words "wait" and "2".
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and lets no game time pass.
            if (words.Length == 0) return string.Empty;
            string answer = string.Empty;
            switch (words[0])
            {
                case "wait":
                    // With no number, one second passes. The invariant culture makes "0.5" parse
                    // the same on every locale, and text that is not a number throws to the
                    // caller. The early return skips the Settle below, so "wait 2" advances
                    // exactly 2.
                    Host.Run(words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1);
                    return string.Empty;
                case "back":
                    // Escape is the key Unity reports for the platform back button.
                    Input.PressKey(KeyCode.Escape);
                    break;
                case "pause":
                    Host.Pause(true);
                    break;
                case "resume":
                    Host.Pause(false);
                    break;
                case "notification":
                    // Opens the first scheduled reminder as if the player had tapped it, then
                    // resumes the app as the OS would when bringing it to the front.
                    var reminder = BraviNor.PlatformUtils.Notifications.Scheduled.FirstOrDefault();
                    if (reminder == null) return "no reminder scheduled";
                    BraviNor.PlatformUtils.Notifications.OpenFromNotification(reminder.Id);
                    Host.Pause(false);
                    break;
                case "quit":
                    Host.Quit();
                    return string.Empty;
                case "drag":
                    // Exactly two cell indices are required; int.Parse throws on a word that is
                    // not a number.
                    answer = words.Length == 3 ? Drag(int.Parse(words[1]), int.Parse(words[2])) : "usage: drag FROM TO";
                    break;
                default:
                    // Any other first word is read as a handler name. The remaining words are
                    // joined back with single spaces and used as the listener argument to match.
                    answer = Tap(words[0], words.Length > 1 ? string.Join(" ", words.Skip(1)) : null);
                    break;
            }
            // Every command except blank, wait and quit lets Settle pass, including one that
            // answered with an error.
            Host.Run(Settle);
            return answer;
        }

        /// <summary>
        /// "Type.Method" or "Type[key].Method": taps the visible button wired to that handler. On an
        /// object that takes pointer gestures instead (a drag handler), the handler gets a gesture
        /// whose movement is the argument "dx,dy".
        /// </summary>
        private static string Tap(string command, string argument)
        {
            // The last dot splits off the method. For "PackView[pack2].ShowPack" the target is
            // "PackView[pack2]" and the method "ShowPack"; the lines below then take key "pack2"
            // and target "PackView".
            int dot = command.LastIndexOf('.');
            if (dot < 0) return "unknown command: " + command;
            string target = command.Substring(0, dot), method = command.Substring(dot + 1), key = null;
            int open = target.IndexOf('[');
            if (open >= 0)
            {
                key = target.Substring(open + 1).TrimEnd(']');
                target = target.Substring(0, open);
            }
            // Found once, so every candidate is tested against the same popup.
            var top = Topmost();
            // A button matches when one of its persistent listeners targets a component whose
            // short type name equals target and whose method name equals method. Argument and key
            // are compared only when given. The first match in FindObjectsOfType order wins.
            var button = Buttons().Where(b => Reachable(b, top)).FirstOrDefault(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Any(i =>
            {
                var t = b.onClick.GetPersistentTarget(i);
                return t != null && t.GetType().Name == target && b.onClick.GetPersistentMethodName(i) == method
                    && (argument == null || Equals(b.onClick.GetPersistentArgument(i)?.ToString(), argument))
                    && (key == null || KeyOf(t) == key);
            }));
            if (button != null)
            {
                // Invoking onClick runs the listeners as a click would, without sending any
                // pointer events.
                button.onClick.Invoke();
                return string.Empty;
            }
            // Fallback when no button matches: an active component of that type name that takes
            // event-system callbacks and lies within reach. Its method must take exactly one
            // PointerEventData, such as OnDrag.
            var handler = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name == target && m.isActiveAndEnabled && m is IEventSystemHandler && Reachable(m, top));
            var gesture = handler?.GetType().GetMethod(method, new[] { typeof(PointerEventData) });
            if (gesture == null) return "nothing on screen answers " + command;
            // "30,-5" gives a delta of (30, -5); with no argument the delta is zero.
            var delta = (argument ?? "0,0").Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            gesture.Invoke(handler, new object[] { new PointerEventData(null) { delta = new Vector2(delta[0], delta[1]) } });
            return string.Empty;
        }

        /// <summary>
        /// Tells apart several buttons wired to the same handler: the pack id, the level title, or
        /// the index of the cell that holds the hex. Tap and Name both use it, so a name printed by
        /// Screen can be typed back as a command.
        /// </summary>
        private static string KeyOf(Object target)
        {
            switch (target)
            {
                case PackView pack: return pack.packId;
                case LevelView level: return level.GetLevelItemInfo().title;
                // The hex's parent is its cell socket, as CellPrefab in Scene builds it.
                case BoardHex hex: return hex.transform.parent.GetComponent<BoardCell>()?.cellIndex.ToString();
                default: return null;
            }
        }

        /// <summary>Drags the hex of one board cell onto another: begin drag, drop, end drag.</summary>
        private static string Drag(int from, int to)
        {
            // Refuses in this order: no game view, board not under the topmost popup, then no
            // active hex or target cell.
            if (!Singleton<GameView>.inst.isActive()) return "no board on screen";
            if (!Reachable(Singleton<GameBoard>.inst, Topmost())) return "nothing on screen answers drag";
            BoardCell source = Singleton<GameBoard>.inst.GetBoardCell(from), target = Singleton<GameBoard>.inst.GetBoardCell(to);
            var hex = source.boardHex;
            if (hex == null || !hex.gameObject.activeInHierarchy || !target.gameObject.activeInHierarchy) return "no hex there";
            // One event object carries the whole gesture through all four calls.
            var data = new PointerEventData(null);
            hex.OnBeginDrag(data);
            // The pointer is moved over the target before OnDrag, so drag code that reads the
            // mouse position sees it over that cell.
            Input.mousePosition = target.transform.position;
            hex.OnDrag(data);
            // Drop comes before end-drag, the order in which Unity's event system delivers a
            // release.
            target.OnDrop(data);
            hex.OnEndDrag(data);
            return string.Empty;
        }

        private static IEnumerable<Button> Buttons()
        {
            // Disabled or non-interactable buttons are never tapped or counted.
            return Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled && b.interactable);
        }

        /// <summary>The open popups in drawing order: later in the hierarchy is drawn over earlier.</summary>
        private static List<MonoBehaviour> Popups()
        {
            // Sorting is ordinal on DrawOrder paths. Sibling indices are padded to four digits, so
            // sibling 10 ("0010") sorts after sibling 9 ("0009") instead of before it.
            return Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is IPopup && m.gameObject.activeInHierarchy).OrderBy(m => DrawOrder(m.transform), StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Null when no popup is open.
        /// </summary>
        private static MonoBehaviour Topmost() { return Popups().LastOrDefault(); }

        private static string DrawOrder(Transform t)
        {
            // A child of child 10 of the canvas, at sibling index 2, gets "/0000/0010/0002" when
            // the canvas is root sibling 0. Enumerating the parent gives its children in sibling
            // order.
            return t.parent == null ? "" : DrawOrder(t.parent) + "/" + t.parent.Cast<Transform>().ToList().IndexOf(t).ToString("D4");
        }

        /// <summary>While a popup is open, a player can touch only what lies inside the topmost one.</summary>
        private static bool Reachable(Component c, MonoBehaviour top)
        {
            // With no popup open, everything is reachable. Otherwise the component must be the
            // topmost popup or lie below it.
            if (top == null) return true;
            for (var t = c.transform; t != null; t = t.parent)
                if (t == top.transform) return true;
            return false;
        }

        /// <summary>The screen as text: the view, the open popups, their texts and buttons, the board.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            // Null when there is no current view or it is not a MonoBehaviour.
            var view = Singleton<ViewManager>.inst.CurrentView as MonoBehaviour;
            var popups = Popups();
            // The view comes first, then the popups from back to front; the board follows only for
            // the game view.
            if (view != null && view.gameObject.activeInHierarchy) Describe(text, "view", view, popups);
            foreach (var popup in popups) Describe(text, "popup", popup, popups);
            if (view is GameView) Board(text);
            return text.ToString();
        }

        private static void Describe(StringBuilder text, string kind, MonoBehaviour part, List<MonoBehaviour> popups)
        {
            text.AppendLine(kind + ": " + part.GetType().Name);
            // Popups nested inside this part are excluded, so their texts and buttons are listed
            // under their own entry and not twice.
            var inner = popups.Where(p => p != part).Select(p => p.gameObject).ToList();
            bool Own(Component c) => Inside(c.transform, part.transform, inner);
            foreach (var label in part.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && Own(t)))
                text.AppendLine("  " + label.text.Replace("\n", " / "));
            var taps = part.GetComponentsInChildren<Button>().Where(b => b.isActiveAndEnabled && b.interactable && Own(b))
                .SelectMany(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Select(i => Name(b.onClick, i))).Where(n => n != null).Distinct().ToList();
            // Buttons are listed only for the topmost popup, or for the view when no popup is
            // open: the same set that Reachable lets Tap press.
            if (taps.Count > 0 && (popups.Count == 0 || part == popups.Last())) text.AppendLine("  buttons: " + string.Join("  ", taps));
        }

        private static bool Inside(Transform t, Transform root, List<GameObject> excluded)
        {
            // Walks up to root. A component counts as the part's own unless it, or an ancestor
            // below root, is one of the excluded popups.
            for (; t != null && t != root; t = t.parent)
                if (excluded.Contains(t.gameObject)) return false;
            return true;
        }

        private static string Name(UnityEngine.Events.UnityEvent e, int i)
        {
            var target = e.GetPersistentTarget(i);
            string key = KeyOf(target), argument = e.GetPersistentArgument(i)?.ToString();
            // Hex buttons are left out; the board section lists cells instead, and drag reaches
            // them.
            if (target is BoardHex) return null;
            string state = State(target, argument);
            // Produces "Type[key].Method argument (state)", for example
            // "TreasuryView.ClickTreasure tr3 (locked)". The part before the state is what Tap
            // parses back.
            return target.GetType().Name + (key == null ? "" : "[" + key + "]") + "." + e.GetPersistentMethodName(i) + (argument == null ? "" : " " + argument)
                + (state == null ? "" : " (" + state + ")");
        }

        /// <summary>What the button's art shows: a locked or finished level, a locked pack or treasure.</summary>
        private static string State(Object target, string argument)
        {
            switch (target)
            {
                case LevelView level:
                    var sprite = level.background.sprite;
                    string kind = level.GetLevelItemInfo().boss ? "boss " : "";
                    // The lock images are checked before the sprites, so a level showing a lock
                    // reads "locked" whatever its background.
                    if (level.levelClosedImage.enabled || level.levelBossClosedImage.enabled) return kind + "locked";
                    if (sprite == level.levelCompleatedSprite || sprite == level.advancedLevelCompletedSprite || sprite == level.bossLevelCompletedSprite) return kind + "done";
                    return kind + "open";
                case ToggleButton toggle:
                    return toggle.foreground.rectTransform.anchoredPosition.x > -50 ? "on" : "off";
                case PackView pack:
                    return pack.background.sprite == pack.packLocked ? "locked" : null;
                case TreasuryView treasury:
                    // Finds the treasure whose object is named by the button's argument. Its first
                    // child is the tint that BuildTreasuryView creates, and an active tint reads
                    // as "locked".
                    var tint = treasury.imagesContainer.transform.Cast<Transform>().FirstOrDefault(t => t.name == argument)?.GetChild(0);
                    return tint != null && tint.gameObject.activeSelf ? "locked" : null;
                default:
                    return null;
            }
        }

        /// <summary>Each cell: its hex's kind, turn, the colours it shows on each side, and whether it is solved.</summary>
        private static void Board(StringBuilder text)
        {
            var board = Singleton<GameBoard>.inst;
            // Inactive cells are included, sorted by index.
            var cells = board.cellsContainer.GetComponentsInChildren<BoardCell>(true).OrderBy(c => c.cellIndex);
            text.AppendLine("board:");
            foreach (var cell in cells)
            {
                // Any missing link in the chain gives null, which is shown as "empty".
                var hexInfo = cell.boardHex?.cellInfo?.hexInfo;
                string line;
                if (cell.cellInfo == null) line = "no cell";
                else if (hexInfo == null) line = "empty";
                else
                {
                    // Shows each colour at the direction it faces after the current rotation,
                    // unless the hex does not rotate.
                    var sides = hexInfo.lineColors.Select(l => (hexInfo.rotationType == RotationType.NoRotate ? l.Key : hexInfo.GetRotatedDirection(l.Key)) + ":" + l.Value);
                    line = hexInfo.rotationType + " turn " + hexInfo.currentRotation + (hexInfo.@fixed ? " fixed" : "")
                        + (cell.boardHex.cellInfo.educationFake ? " tutorial" : "") + "  " + string.Join(" ", sides)
                        + (cell.isSolved() ? "  solved" : "");
                }
                text.AppendLine("  [" + cell.cellIndex + "] " + line);
            }
        }
    }
}
