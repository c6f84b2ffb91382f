// Playing a level as the player does (board, turns and swaps, finish, next level, boss, pause,
// saved game, tutorial, granny), then the rules these rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Xunit;
using C = LineColorType;
using D = LineDirectionType;

namespace Tests;

public class PlayLevelTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary preferences file and keeps the previous GAME_PREFS
    /// value to put back afterwards.
    /// </summary>
    private readonly string oldPrefs = Environment.GetEnvironmentVariable("GAME_PREFS"), prefs = Path.GetTempFileName();

    public void Dispose()
    {
        // xUnit builds a new instance for each test and disposes it afterwards, so the variable is
        // restored and the file deleted once per test; later tests therefore do not start from
        // this test's progress.
        Environment.SetEnvironmentVariable("GAME_PREFS", oldPrefs);
        File.Delete(prefs);
    }

    private static GameBoard Board => Singleton<GameBoard>.inst;
    private static LevelSerialization Levels => Singleton<LevelSerialization>.inst;
    private static PlayerProgressManager Progress => Singleton<PlayerProgressManager>.inst;

    /// <summary>Starts with basic levels 1..n and the titles given done (or the pref keys given set).</summary>
    private void Begin(int basic, params string[] more)
    {
        // Titles 1-1 to 1-n plus the extras are gathered, game_rated is always added, and
        // duplicates are dropped. A key with no underscore is treated as a title and prefixed with
        // level_completed_. Keys starting with granny_p get 0 and all others get 1. Example:
        // Begin(2, "granny_unlocked") writes level_completed_1-1, level_completed_1-2,
        // granny_unlocked and game_rated, each set to 1.
        var ints = Enumerable.Range(1, basic).Select(i => "1-" + i).Concat(more).Append("game_rated").Distinct()
            .Select(k => "\"" + (k.Contains('_') ? k : "level_completed_" + k) + "\":" + (k.StartsWith("granny_p") ? 0 : 1));
        File.WriteAllText(prefs, "{\"ints\":{" + string.Join(",", ints) + "},\"strings\":{}}");
        Environment.SetEnvironmentVariable("GAME_PREFS", prefs);
        // The start has to come after the file and the variable are set, so the game loads this
        // progress.
        Play.Start();
    }

    /// <summary>
    /// Taps the main menu, then the pack, then the level, so it assumes the main menu is on screen.
    /// </summary>
    private static string Open(string pack, string level) => Play.Do("MainMenu.ShowPacks", "PackView[" + pack + "].ShowPack", "LevelView[" + level + "].PlayLevel");

    /// <summary>
    /// Returns null when cell i holds no hex.
    /// </summary>
    private static HexInfo Hex(int i) => Board.GetBoardCell(i).boardHex.cellInfo?.hexInfo;

    [Fact]
    public void ALevelFromTheMapShowsItsHeaderBoardAndHints()
    {
        Begin(4);
        string screen = Open("pack1", "1-6");
        Assert.StartsWith("view: GameView\n  Basic 6\n  5\n", screen);
        Assert.Contains("[3] RotateAndMove turn Bottom ", screen);
        // The laid-out board must serialize to exactly the start cells stored in level file N6.
        Assert.Equal(JsonWriter.Serialize(Levels.LoadFromFile("N6").startCellsInfo), Board.GetSerializedGameState());
        screen = Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView", "LevelView[1-5].PlayLevel");
        // With four basic levels done, the boss 1-5 is open from the pause menu's map, and its
        // header reads Boss level instead of the pack name.
        Assert.StartsWith("view: GameView\n  Boss level\n  1\n", screen);
    }

    [Fact]
    public void ATapTurnsATurnableHexAndADragSwapsMovableOnes()
    {
        Begin(8);
        Assert.Contains("[5] RotateAndMove turn TopRight ", Open("pack1", "1-9"));
        string screen = Play.Do("BoardHex[0].OnClick", "BoardHex[6].OnClick", "BoardHex[5].OnClick", "BoardHex[3].OnClick");
        // One tap turns a RotateAndMove or RotateNoMove hex one step (hex 5 goes from TopRight to
        // BottomRight), while NoRotate hexes, fixed or not, stay at Top.
        Assert.All(new[] { "[0] NoRotate turn Top ", "[6] NoRotate turn Top fixed ", "[5] RotateAndMove turn BottomRight ", "[3] RotateNoMove turn Top " }, l => Assert.Contains(l, screen));
        // Records the hex in each of cells 0 to 6 so the board can be compared after the refused
        // drags.
        var before = Enumerable.Range(0, 7).Select(Hex).ToList();
        // Drops on a fixed and on a RotateNoMove hex are refused; a RotateNoMove hex is not dragged.
        Play.Do("drag 0 6", "drag 0 3", "drag 3 1");
        // All three drags are accepted as commands, yet none of them changes the board.
        Assert.Equal(before, Enumerable.Range(0, 7).Select(Hex));
        Play.Do("drag 5 1");
        // A drag between two movable hexes swaps them: the hex from cell 5 now sits in cell 1, and
        // the one from cell 1 in cell 5.
        Assert.Equal(new[] { before[5], before[1] }, new[] { Hex(1), Hex(5) });
    }

    [Fact]
    public void SolvingShowsTheFinishMarksTheLevelDoneAndNextOpensTheNextLevel()
    {
        Begin(1);
        Open("pack1", "1-2");
        Assert.Contains("popup: FinishPanel\n  Level complete!", Play.Solve());
        // Next goes from the solved 1-2 straight on to level 3.
        Assert.Contains("Basic 3\n", Play.Do("FinishPanel.OnNextClick"));
        string screen = Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView");
        // Two of 31 are done: 1-1 from Begin and 1-2 just solved; the pack list a step back shows
        // the same count.
        Assert.Contains("Basic 2/31", screen);
        Assert.Contains("LevelView[1-2].PlayLevel (done)", screen);
        Assert.Contains("  Basic\n  2/31\n", Play.Do("LevelsMenuView.ToPacks"));
    }

    [Fact]
    public void TheAdvancedPacksLastLevelAndTheDemoLevelLeadToTheMasterPackPopup()
    {
        // All twenty listed basic levels and Advanced 2-1 to 2-8 are marked done, and
        // advanced_pack_popup_shown is set, so 2-9 is the last Advanced level left.
        Begin(20, "2-1", "2-2", "2-3", "2-4", "2-5", "2-6", "2-7", "2-8", "advanced_pack_popup_shown");
        Open("pack2", "2-9");
        // 2-9 opens with the boss popup, which has to be answered before the board takes moves.
        Play.Do("BossStartPopup.Play");
        Play.Solve();
        // After the last Advanced level, Next leads to the pack list with the Master popup over it
        // instead of to another level.
        Assert.Matches("^view: PacksMenuView(.|\n)*popup: MasterPackPopup", Play.Do("FinishPanel.OnNextClick"));
        // The popup's demo opens a Master level, and finishing that level ends at the same popup.
        Assert.StartsWith("view: GameView\n  Master\n", Play.Do("MasterPackPopup.TryDemo"));
        Play.Solve();
        Assert.Matches("^view: PacksMenuView(.|\n)*popup: MasterPackPopup", Play.Do("FinishPanel.OnNextClick"));
    }

    [Fact]
    public void ReachingTheUnlockCountShowsThePackAvailablePopupOnce()
    {
        // With 1-1 to 1-18 and 1-20 done, solving 1-19 brings the done count to 20, the count at
        // which the test below finds Advanced open.
        Begin(18, "1-20");
        Open("pack1", "1-19");
        Assert.Contains("The Advanced pack is now open", Play.Solve());
        // The popup is put off and 1-19 is played again; the second solve does not raise it, so it
        // appears only once.
        Play.Do("PackAvaliblePopUp.Later", "FinishPanel.OnMenuClick", "LevelView[1-19].PlayLevel");
        Assert.DoesNotContain("popup: PackAvaliblePopUp", Play.Solve());
    }

    [Fact]
    public void ABossLevelOffersPlayOrSkipAndFinishingItUnlocksItsTreasure()
    {
        Begin(4);
        Assert.Contains("popup: BossStartPopup", Open("pack1", "1-5"));
        // Skip moves straight on to 1-6 without playing the boss.
        Assert.StartsWith("view: GameView\n  Basic 6\n", Play.Do("BossStartPopup.Skip"));
        // Skipping did not complete 1-5: opening it again from the map shows the boss popup once
        // more.
        Assert.Contains("popup: BossStartPopup", Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView", "LevelView[1-5].PlayLevel"));
        Assert.DoesNotContain("popup: BossStartPopup", Play.Do("BossStartPopup.Play"));
        // Treasure tr1 stays locked until the boss is solved; the finish panel then shows its big
        // image, and the treasury lists tr1 open while tr2 is still locked.
        var treasure = Singleton<TreasuryController>.inst.FindTreasureById("tr1");
        Assert.False(treasure.Unlocked);
        Assert.Contains("You beat the boss!", Play.Solve());
        Assert.True(treasure.Unlocked);
        Assert.Equal("treasureBig1", Singleton<GameView>.inst.finishPanel.prizeImage.sprite.name);
        Assert.Contains("ClickTreasure tr1  TreasuryView.ClickTreasure tr2 (locked)", Play.Do("FinishPanel.ShowTreasury"));
    }

    [Fact]
    public void PauseContinuesRestartsOrLeavesForTheLevelMap()
    {
        Begin(0);
        Open("pack1", "1-2");
        // Board states are taken at the start and after one swap; Continue must keep the moved
        // state, and Reset must bring back the start.
        string start = Board.GetSerializedGameState();
        Play.Do("drag 0 1");
        string moved = Board.GetSerializedGameState();
        Assert.Contains("popup: GamePausePanel", Play.Do("GameView.GamePause True"));
        Assert.DoesNotContain("popup: GamePausePanel", Play.Do("GamePausePanel.ContinuePlay"));
        Assert.Equal(moved, Board.GetSerializedGameState());
        Play.Do("GameView.GamePause True", "GamePausePanel.ResetLevel");
        Assert.Equal(start, Board.GetSerializedGameState());
        Assert.StartsWith("view: LevelsMenuView", Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView"));
    }

    [Fact]
    public void AnOpenPopupCoversTheBoardFromDragsAndTaps()
    {
        Begin(0);
        Open("pack1", "1-2");
        string start = Board.GetSerializedGameState();
        // While the pause popup is open, the hint button is absent and board commands are refused
        // with a message rather than acting. Commands.Run is called directly here because Play.Do
        // would fail on that refusal.
        Assert.DoesNotContain("GameView.OnHintPress", Play.Do("GameView.GamePause True"));
        Assert.Equal("nothing on screen answers drag", Example.Commands.Run("drag 0 1"));
        Assert.Equal("nothing on screen answers BoardHex[0].OnClick", Example.Commands.Run("BoardHex[0].OnClick"));
        Assert.Equal(start, Board.GetSerializedGameState());
    }

    [Fact]
    public void ALevelLeftAfterAMoveIsOfferedAfterARestartRestoredAsLeftAndDroppedWhenSolved()
    {
        Begin(30);
        Open("pack1", "1-31");
        // 1-31 is a boss; after Play, one swap and one turn, the serialized state is the level as
        // it was left.
        Play.Do("BossStartPopup.Play", "drag 1 0", "BoardHex[4].OnClick");
        string left = Board.GetSerializedGameState();
        // The pause menu leads to the map and quit ends the run while the level is still
        // unfinished.
        Play.Do("GameView.GamePause True", "GamePausePanel.GoToLevelListView", "quit");
        Play.Start();
        Assert.Contains("You have an unfinished level", Play.Do("MainMenu.ShowPacks"));
        // OK on the saved-game popup opens the left level directly, with no boss popup, and its
        // board serializes exactly as it was left.
        string screen = Play.Do("PopUp.OkPress");
        Assert.StartsWith("view: GameView\n  Boss level\n", screen);
        Assert.DoesNotContain("popup: BossStartPopup", screen);
        Assert.Contains("[5] no cell", screen);
        Assert.Equal(left, Board.GetSerializedGameState());
        Play.Solve();
        // Solving drops the saved game, so no unfinished games remain and the level_progress_N31
        // key is gone.
        Assert.False(Progress.HasUncompletedGames() || PlayerPrefs.HasKey("level_progress_N31"));
    }

    [Fact]
    public void TheTutorialShowsOnItsLevelAndATapClosesIt()
    {
        Begin(0);
        string screen = Open("pack1", "1-1");
        Assert.Contains("Tap a highlighted hex to turn it.", screen);
        // With nothing done, 1-1 shows its tutorial text and marks hex 3 as the tutorial hex.
        Assert.Contains("[3] RotateNoMove turn TopLeft tutorial ", screen);
        // The first tap only closes the tutorial and drops the mark, leaving the hex at TopLeft;
        // the second tap turns it and finishes the level.
        screen = Play.Do("BoardHex[3].OnClick");
        Assert.DoesNotContain("Tap a highlighted hex", screen);
        Assert.Contains("[3] RotateNoMove turn TopLeft  ", screen);
        Assert.Contains("popup: FinishPanel", Play.Do("BoardHex[3].OnClick"));
        // After Next, the tutorial does not show on the following level.
        Assert.DoesNotContain("Tap a highlighted hex", Play.Do("OfferPopup.Later", "FinishPanel.OnNextClick"));
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(10, false)]
    public void GrannyShowsOnTheLevelMapAheadOrBehindWithHerPhrase(int done, bool ahead)
    {
        // With nothing done the granny is drawn ahead; with ten done and granny_progress_lev_pack1
        // at 0 she is behind. In the ahead case game_rated only fills the second argument, because
        // Begin adds it anyway and Distinct drops the duplicate.
        Begin(done, "granny_unlocked", ahead ? "game_rated" : "granny_progress_lev_pack1"); // granny at 4, or at 3 to 5
        string screen = Play.Do("MainMenu.ShowPacks", "PackView[pack1].ShowPack");
        // Exactly one granny must be on the map.
        var granny = UnityEngine.Object.FindObjectsOfType<GrannyPrefab>().Single();
        Assert.Same(ahead ? granny.ahead : granny.behind, granny.grannyImage.sprite);
        var phrases = Localization.GetStringsList("game_baseGrannyPhrases").Concat(Localization.GetStringsList(ahead ? "game_winGrannyPhrases" : "game_loseGrannyPhrases"));
        // Her phrase comes from the base list or from the win or lose list that matches her place,
        // and it appears on a line of its own.
        Assert.Contains(phrases, p => screen.Contains("  " + p + "\n"));
        Assert.DoesNotContain(granny.popup.messageText.text, Play.Do("GrannyPrefab.OnClick"));
    }

    [Fact]
    public void HexInfoTurnsAlongTheRingAndMatchesByTypeAndColours()
    {
        // Local helper that builds a hex of one rotation type from direction and colour pairs.
        HexInfo Hex(RotationType type, params (D, C)[] lines) => new HexInfo { rotationType = type, lineColors = lines.ToDictionary(l => l.Item1, l => l.Item2) };
        var move = RotationType.RotateAndMove;
        var hex = Hex(move, (D.Top, C.Red), (D.TopRight, C.Blue));
        var ring = new List<D>();
        // Six turns walk the ring of directions once in RealValues order and come back to Top.
        for (int i = 0; i < 6; i++, hex.RotateNext()) ring.Add(hex.currentRotation);
        Assert.Equal(hex.RealValues, ring);
        Assert.Equal(D.Top, hex.currentRotation);
        // Three more turns put the hex at the opposite position, so its TopRight line now points
        // BottomLeft, and GetOriginalDirection undoes GetRotatedDirection for every direction.
        hex.RotateNext(); hex.RotateNext(); hex.RotateNext();
        Assert.Equal(D.BottomLeft, hex.GetRotatedDirection(D.TopRight));
        Assert.All(ring, d => Assert.Equal(d, hex.GetOriginalDirection(hex.GetRotatedDirection(d))));
        // GetColor reads by the current, turned direction (the blue line now at BottomLeft), while
        // ColorFor reads by the original direction; Top holds no line, so it gives NoColor.
        Assert.Equal(new[] { C.Blue, C.Blue, C.NoColor }, new[] { hex.GetColor(D.BottomLeft), hex.ColorFor(D.TopRight), hex.GetColor(D.Top) });
        // Matching ignores the current turn and the order in which lines were added, but it needs
        // the same rotation type and the same lines and colours; null never matches.
        Assert.True(hex.IsMatch(Hex(move, (D.TopRight, C.Blue), (D.Top, C.Red))));
        Assert.False(hex.IsMatch(Hex(RotationType.RotateNoMove, (D.Top, C.Red), (D.TopRight, C.Blue))));
        Assert.False(hex.IsMatch(Hex(move, (D.Top, C.Red), (D.TopRight, C.Green))));
        Assert.False(hex.IsMatch(Hex(move, (D.Top, C.Red))));
        Assert.False(hex.IsMatch(null));
    }

    [Fact]
    public void EveryLevelsSolutionFinishesItsStartDoesNotAndNeighboursPair()
    {
        Play.Start();
        // Any hex gives the six directions in ring order, so index plus 3 mod 6 is the opposite
        // direction; for example, Top at index 0 pairs with Bottom at index 3.
        var ring = new HexInfo().RealValues;
        // Summarises each cell's hex as its colours by direction, rotation type and fixed flag,
        // with an empty string for an empty cell. Sorting the summaries makes start and solution
        // comparable as collections regardless of where each hex sits.
        string Hexes(List<CellInfo> cells) => string.Join(";", cells.Select(c => c?.hexInfo == null ? "" : string.Concat(c.hexInfo.lineColors.OrderBy(l => l.Key)) + c.hexInfo.rotationType + c.hexInfo.@fixed).OrderBy(h => h));
        var infos = Levels.AllLevelsList.Concat(Levels.MasterDemoPack.levels).Select(l => Levels.LoadFromFile(l.fileName)).ToList();
        // Across all levels, sides are only 2 and 3, at least one board is rotated, all three
        // rotation types appear, and at least one hex is fixed.
        Assert.Equal(new[] { 2, 3 }, infos.Select(l => l.side).Distinct().OrderBy(s => s));
        Assert.Contains(infos, l => l.rotation != 0);
        var hexes = infos.SelectMany(l => l.startCellsInfo).Where(c => c?.hexInfo != null).Select(c => c.hexInfo).ToList();
        Assert.Equal(3, hexes.Select(h => h.rotationType).Distinct().Count());
        Assert.Contains(hexes, h => h.@fixed);
        foreach (var level in infos)
        {
            Singleton<GameView>.inst.currentLevelInfo = level;
            Board.InitBoard(level);
            // A level's start must not already count as finished, and it must hold the same hexes
            // as its solution, only placed and turned differently.
            Assert.False(Board.CheckForFinish(), level.fileName);
            Assert.Equal(Hexes(level.solutionCellsInfo), Hexes(level.startCellsInfo));
            var cells = level.startCellsInfo.Select((c, i) => Board.GetBoardCell(i)).ToList();
            // Neighbour links go both ways: if n is c's neighbour in direction d, then c is n's
            // neighbour in the direction opposite d.
            Assert.All(cells, c => Assert.All(c.neighbours.Where(n => n.Value != null), n => Assert.Same(c, n.Value.neighbours[ring[(ring.IndexOf(n.Key) + 3) % 6]])));
            // Only inner cells have all six neighbours: a side-2 board has just its centre, and a
            // side-3 board has the centre plus its six neighbours, 7 in all.
            Assert.Equal(level.side == 2 ? 1 : 7, cells.Count(c => c.neighbours.Values.All(n => n != null)));
            // The board is rebuilt from the solution, which must then report finished.
            level.startCellsInfo = level.solutionCellsInfo;
            Board.InitBoard(level);
            Assert.True(Board.CheckForFinish(), level.fileName);
        }
    }

    [Fact]
    public void LevelsOpenByTheBudgetAndPacksByTheirRules()
    {
        Begin(4);
        // With four basic levels done, titles up to 1-7 are open but 1-8 is not, and Advanced and
        // Master are locked while pack4 is not.
        Assert.Equal(new[] { true, true, true, false }, new[] { "1-4", "1-5", "1-7", "1-8" }.Select(t => Progress.IsLevelAvalible(t, Levels.BasicPack)));
        Assert.Equal(new[] { true, true, false }, new[] { "pack2", "pack3", "pack4" }.Select(Levels.IsPackLocked));
        Assert.Contains("PackView[pack2].ShowPack (locked)", Play.Do("MainMenu.ShowPacks"));
        var from = new[] { Levels.BasicPack.levels.Last(), Levels.AdvancedPack.levels.Last(), Levels.MasterPack.levels.Last(), Levels.BasicPack.levels[0] };
        // The last Basic level leads to 2-1 and the last Advanced to 3-1, while the last Master
        // has none; from 1-1, with its flag true, the next level is 1-5.
        Assert.Equal(new[] { "2-1", "3-1", null, "1-5" }, from.Select(l => Levels.FindNextLevelTo(l, l.title == "1-1")?.title));
        // Begin rewrites the same preferences file and starts again; twenty basic levels done
        // opens Advanced and its 2-2.
        Begin(20);
        Assert.False(Levels.IsPackLocked("pack2"));
        Assert.True(Progress.IsLevelAvalible("2-2", Levels.AdvancedPack));
    }
}
