using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Plays the game through the example's typed commands, as a player does.</summary>
    internal static class Play
    {
        /// <summary>A new start on the main menu (preferences from GAME_PREFS, else none).</summary>
        public static string Start(System.Action beforeStart = null)
        {
            Commands.Start(beforeStart);
            return Commands.Screen();
        }

        /// <summary>A start on a device whose saved preferences are this JSON; GAME_PREFS is put back after.</summary>
        public static string StartWith(string prefs)
        {
            string screen = null;
            OnDevice(prefs, () => screen = Start());
            return screen;
        }

        /// <summary>Plays on one device: its preferences file (GAME_PREFS), holding this JSON at first, is kept across the play's starts.</summary>
        public static void OnDevice(string prefs, Action play)
        {
            string path = Path.GetTempFileName(), old = Environment.GetEnvironmentVariable("GAME_PREFS");
            File.WriteAllText(path, prefs);
            Environment.SetEnvironmentVariable("GAME_PREFS", path);
            try { play(); }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_PREFS", old);
                File.Delete(path);
            }
        }

        /// <summary>Runs each command, failing when one is refused; answers the screen after them.</summary>
        public static string Do(params string[] lines)
        {
            foreach (var line in lines)
                Assert.Equal(string.Empty, Commands.Run(line));
            return Commands.Screen();
        }

        /// <summary>Plays the board to its solution as a player would: swaps into place, then turns.</summary>
        public static string Solve()
        {
            var solution = Singleton<GameView>.inst.currentLevelInfo.solutionCellsInfo;
            var hexes = Enumerable.Range(0, solution.Count).Select(i => Singleton<GameBoard>.inst.GetBoardCell(i).boardHex.cellInfo?.hexInfo).ToList();
            var moves = new List<string>();
            for (int i = 0; i < hexes.Count; i++)
            {
                if (hexes[i] == null || hexes[i].IsMatch(solution[i].hexInfo)) continue;
                int j = hexes.FindIndex(i + 1, h => h != null && !h.@fixed && h.rotationType != RotationType.RotateNoMove && h.IsMatch(solution[i].hexInfo));
                moves.Add("drag " + j + " " + i);
                (hexes[i], hexes[j]) = (hexes[j], hexes[i]);
            }
            for (int i = 0; i < hexes.Count; i++)
                if (hexes[i] != null && hexes[i].rotationType != RotationType.NoRotate)
                    moves.AddRange(Enumerable.Repeat("BoardHex[" + i + "].OnClick", (6 - hexes[i].CurrentRotationNum()) % 6));
            Do(moves.ToArray());
            Assert.Empty(Host.Exceptions);
            string screen = Do("wait 3");
            // an offer that opens over the finish is put off, as a player does
            return screen.Contains("popup: OfferPopup") ? Do("OfferPopup.Later") : screen;
        }
    }
}
