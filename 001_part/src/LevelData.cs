/*
 * Level data and the level catalogue. CellInfo and HexInfo describe one tile: a colour per edge
 * keyed by unrotated direction plus a current rotation, with helpers that translate between
 * rotated and unrotated sides and compare tiles. LevelSerialization loads the pack list from the
 * Levels/list resource on first access, chains the packs, points each level back at its pack and
 * builds a flat list, then answers lookups, next-level and lock queries from those caches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class CellInfo {
	public HexInfo hexInfo;
	public bool educationFake = false;

	/// <summary>
	/// A cell with no hex never matches, even another empty cell; otherwise the hex comparison
	/// decides.
	/// </summary>
	public bool IsMatchInfo(CellInfo other) {
		if (hexInfo == null)
			return false;
		else
			return hexInfo.IsMatch(other.hexInfo);
	}
}

public class HexInfo {
	public bool @fixed = false;
	public RotationType rotationType;
	public LineDirectionType currentRotation;
	public Dictionary<LineDirectionType, LineColorType> lineColors;

	/// <summary>
	/// The six directions in clockwise order from Top; positions 0 to 5 serve as rotation steps.
	/// </summary>
	private List<LineDirectionType> realValues;
	public List<LineDirectionType> RealValues {
		get {
			return realValues;
		}
	}

	public HexInfo() {
		realValues = new List<LineDirectionType> {
			LineDirectionType.Top,
			LineDirectionType.TopRight,
			LineDirectionType.BottomRight,
			LineDirectionType.Bottom,
			LineDirectionType.BottomLeft,
			LineDirectionType.TopLeft
		};
	}

	/// <summary>
	/// Returns the entry one past index, wrapping at six: index 5 and index -1 both give Top.
	/// Callers add 5 so the net shift is zero.
	/// </summary>
	private LineDirectionType GetRealValue(int index) {
		return realValues[((index + 1) % realValues.Count)];
	}

	/// <summary>
	/// Returns the colour on the edge opposite to direction, e.g. asking for Bottom reads the Top
	/// edge; other values give NoColor.
	/// </summary>
	public LineColorType ColorFor(LineDirectionType direction) {
		switch (direction) {
		case LineDirectionType.Bottom:
			return GetColor(LineDirectionType.Top);
		case LineDirectionType.Top:
			return GetColor(LineDirectionType.Bottom);
		case LineDirectionType.TopRight:
			return GetColor(LineDirectionType.BottomLeft);
		case LineDirectionType.TopLeft:
			return GetColor(LineDirectionType.BottomRight);
		case LineDirectionType.BottomLeft:
			return GetColor(LineDirectionType.TopRight);
		case LineDirectionType.BottomRight:
			return GetColor(LineDirectionType.TopLeft);
		default:
			return LineColorType.NoColor;
		}
	}

	public LineColorType GetColor(LineDirectionType direction) {
		LineDirectionType originalDirection = GetOriginalDirection(direction);
		if (lineColors.ContainsKey(originalDirection))
			return lineColors[originalDirection];
		else
			return LineColorType.NoColor;
	}

	/// <summary>
	/// Net position is (line + rotation) mod 6: TopRight (1) under rotation BottomRight (2) becomes
	/// Bottom (3).
	/// </summary>
	public LineDirectionType GetRotatedDirection(LineDirectionType line) {
		return GetRealValue(realValues.IndexOf(line) + realValues.IndexOf(currentRotation) + 5);
	}

	/// <summary>
	/// Inverse of GetRotatedDirection, position (line - rotation + 6) mod 6: Bottom (3) under
	/// rotation BottomRight (2) maps back to TopRight (1). The enum's zero value returns line
	/// unchanged.
	/// </summary>
	public LineDirectionType GetOriginalDirection(LineDirectionType line) {
		if (currentRotation == 0)
			return line;
		return GetRealValue(realValues.IndexOf(line) - realValues.IndexOf(currentRotation) + 5);
	}

	public float GetRotationAngle() {
		return GetRotationAngle(currentRotation);
	}

	/// <summary>
	/// The angle is -60 degrees times the direction's position in realValues; Top and unlisted
	/// values give 0.
	/// </summary>
	public float GetRotationAngle(LineDirectionType line) {
		switch (line) {
		case LineDirectionType.TopRight:
			return -60f;
		case LineDirectionType.TopLeft:
			return -300f;
		case LineDirectionType.Bottom:
			return -180f;
		case LineDirectionType.BottomRight:
			return -120f;
		case LineDirectionType.BottomLeft:
			return -240f;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Advances one step clockwise, TopLeft wrapping to Top; a value not in the list becomes Top
	/// because IndexOf returns -1.
	/// </summary>
	public void RotateNext() {
		currentRotation = GetRealValue(realValues.IndexOf(currentRotation));
	}

	/// <summary>
	/// Two hexes match only with the same rotation type and exactly the same set of
	/// direction-to-colour entries. The current rotation is not compared. If either hex has no
	/// colours, they match only when the other also has none.
	/// </summary>
	public bool IsMatch(HexInfo hi) {
		if (hi == null)
			return false;
		if (hi.lineColors == null)
			return lineColors == null || lineColors.Count == 0;
		if (lineColors == null)
			return hi.lineColors.Count == 0;

		if (hi.rotationType != rotationType)
			return false;

		foreach (LineDirectionType dir in hi.RealValues) {
			if (lineColors.ContainsKey(dir)) {
				if (!hi.lineColors.ContainsKey(dir))
					return false;
				else {
					if (lineColors[dir] != hi.lineColors[dir])
						return false;
				}
			} else {
				if (hi.lineColors.ContainsKey(dir))
					return false;
			}
		}

		// The loop only visits the six known directions, so this count check rejects a dictionary
		// with extra keys outside them.
		if (hi.lineColors.Count != lineColors.Count)
			return false;

		return true;
	}

	public int CurrentRotationNum() {
		switch (currentRotation) {
		case LineDirectionType.Top:
			return 0;
		case LineDirectionType.TopRight:
			return 1;
		case LineDirectionType.BottomRight:
			return 2;
		case LineDirectionType.Bottom:
			return 3;
		case LineDirectionType.BottomLeft:
			return 4;
		case LineDirectionType.TopLeft:
			return 5;
		default:
			return 0;
		}
	}
}

public class LevelInfo {
	public string fileName;
	public int side;
	public int rotation;
	public List<CellInfo> startCellsInfo;
	public List<CellInfo> solutionCellsInfo;
	public int twoStarsMovesCount;
	public int threeStarsMovesCount;
}

public class LevelListItemInfo {
	public string fileName;
	public string title;
	public PackInfo pack;

	public bool boss = false;

	/// <summary>
	/// Drops the first character and parses the rest, so "A7" gives 7; any failure, a null or
	/// non-numeric name included, returns 0.
	/// </summary>
	public int GetLevelNum() {
		try {
			int num = int.Parse(fileName.Remove(0, 1));
			return num;
		} catch (System.Exception) {
			return 0;
		}
	}

	/// <summary>
	/// "MD" is tested before "M" because a demo name also contains M; names matching none fall back
	/// to the basic pack.
	/// </summary>
	public PackInfo GetPack() {
		if (fileName.Contains("N"))
			return Singleton<LevelSerialization>.inst.BasicPack;
		if (fileName.Contains("A"))
			return Singleton<LevelSerialization>.inst.AdvancedPack;
		if (fileName.Contains("MD"))
			return Singleton<LevelSerialization>.inst.MasterDemoPack;
		if (fileName.Contains("M"))
			return Singleton<LevelSerialization>.inst.MasterPack;
		return Singleton<LevelSerialization>.inst.BasicPack;
	}
}

public class LevelSerialization : Singleton<LevelSerialization> {
	private const string levelsPath = "/Resources/Levels/";
	private List<PackInfo> cachedPacks = null;
	private List<LevelListItemInfo> allLevels = null;

	/// <summary>
	/// First access parses the list resource; the index order 0 to 3 used below is the order
	/// ParsePacks adds them.
	/// </summary>
	public List<PackInfo> Packs {
		get {
			if (cachedPacks == null) {
				ParsePacks();
			}
			return cachedPacks;
		}
	}

	public PackInfo BasicPack {
		get { return Packs[0]; }
	}

	public PackInfo AdvancedPack {
		get { return Packs[1]; }
	}

	public PackInfo MasterPack {
		get { return Packs[2]; }
	}

	public PackInfo MasterDemoPack {
		get { return Packs[3]; }
	}

	public List<LevelListItemInfo> AllLevelsList {
		get {
			if (allLevels == null) {
				ParsePacks();
			}
			return allLevels;
		}
	}

	public LevelInfo LoadFromFile(string filename) {
		string text = ((TextAsset)Resources.Load(string.Concat("Levels/", filename), typeof(TextAsset))).text;
		LevelInfo data = JsonParser.ParseJson(text, typeof(LevelInfo)) as LevelInfo;
		data.fileName = filename;
		return data;
	}

	public LevelListItemInfo FindLevelListItemInfoByName(string name) {
		foreach (PackInfo p in Packs) {
			foreach (LevelListItemInfo l in p.levels) {
				if (l.fileName == name)
					return l;
			}
		}
		return null;
	}

	public LevelListItemInfo FindLevelListItemInfoByTitle(string title) {
		foreach (PackInfo p in Packs) {
			foreach (LevelListItemInfo l in p.levels) {
				if (l.title == title)
					return l;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the title itself when no pack holds it; FindLevelTitleByFilename falls back to the
	/// file name the same way.
	/// </summary>
	public string FindLevelFilenameByTitle(string title) {
		foreach (PackInfo p in Packs) {
			LevelListItemInfo levelInfo = p.levels.Find((LevelListItemInfo l) => {
				return l.title == title;
			});
			if (levelInfo != null)
				return levelInfo.fileName;
		}
		return title;
	}

	public string FindLevelTitleByFilename(string fileName) {
		foreach (PackInfo p in Packs) {
			LevelListItemInfo levelInfo = p.levels.Find((LevelListItemInfo l) => {
				return l.fileName == fileName;
			});
			if (levelInfo != null)
				return levelInfo.title;
		}
		return fileName;
	}

	/// <summary>
	/// With onlyUnfinished, levels completed by title are skipped by recursing until an unfinished
	/// level or null.
	/// </summary>
	public LevelListItemInfo FindNextLevelTo(LevelListItemInfo level, bool onlyUnfinished) {
		LevelListItemInfo nextLvl = Singleton<LevelSerialization>.inst.FindNextLevelTo(level);

		if (onlyUnfinished && nextLvl != null && Singleton<PlayerProgressManager>.inst.IsLevelCompleted(nextLvl.title))
			return FindNextLevelTo(nextLvl, onlyUnfinished);
		else
			return nextLvl;
	}

	/// <summary>
	/// Next level in the same pack, or the first level of the next pack after the last one; null
	/// after the master or demo pack's last level.
	/// </summary>
	private LevelListItemInfo FindNextLevelTo(LevelListItemInfo level) {
		PackInfo pack = level.pack;
		List<LevelListItemInfo> curPack = pack.levels;
		if (curPack.Last() != level) {
			return curPack[curPack.IndexOf(level) + 1];
		} else {
			if (pack.nextPackInfo != null)
				return pack.nextPackInfo.levels[0];
		}
		return null;
	}

	public PackInfo FindPackById(string packId) {
		return Packs.FirstOrDefault(p => p.packId == packId);
	}

	/// <summary>
	/// The global unlock flag wins, the master pack follows its own progress flag, and a pack with
	/// a predecessor stays locked while fewer than unlockRuleLevels of that predecessor's levels
	/// are completed: with a rule of 20 and 19 done it is locked. Other packs, unknown ids
	/// included, are open.
	/// </summary>
	public bool IsPackLocked(string packId) {
		if (Singleton<BuildTypeSettings>.inst.LevelsUnlocked)
			return false;
		if (packId == Singleton<LevelSerialization>.inst.MasterPack.packId)
			return !Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked;
		PackInfo curPackInfo = FindPackById(packId);
		if (curPackInfo != null && curPackInfo.prevPackInfo != null) {
			return Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(curPackInfo.prevPackInfo).Count < curPackInfo.unlockRuleLevels;
		}
		return false;
	}

	/// <summary>
	/// Any id other than advanced or the two master packs, unknown ones included, gets the basic
	/// name.
	/// </summary>
	public string GetPackName(string packId) {
		if (packId == AdvancedPack.packId)
			return Singleton<Localization>.inst["packs_advanced"];
		else if (packId == MasterPack.packId || packId == MasterDemoPack.packId)
			return Singleton<Localization>.inst["packs_master"];
		else
			return Singleton<Localization>.inst["packs_basic"];
	}

	private void ParsePacks() {
		string text = ((TextAsset)Resources.Load("Levels/list", typeof(TextAsset))).text;
		PackInfoList list = JsonParser.ParseJson(text, typeof(PackInfoList)) as PackInfoList;

		List<PackInfo> packInfos = new List<PackInfo>();
		packInfos.Add(list.basicPack);
		packInfos.Add(list.advancedPack);
		packInfos.Add(list.masterPack);
		packInfos.Add(list.masterDemoPack);

		// Only basic, advanced and master are chained, and only advanced gets a predecessor; the
		// demo pack stays unlinked.
		packInfos[0].nextPackInfo = packInfos[1];
		packInfos[1].nextPackInfo = packInfos[2];
		packInfos[1].prevPackInfo = packInfos[0];

		foreach (PackInfo pack in packInfos) {
			foreach (LevelListItemInfo lvl in pack.levels) {
				lvl.pack = pack;
			}
		}

		// Set before the pack properties below are read, since they go through Packs and would
		// parse again while the cache is null.
		cachedPacks = packInfos;
		// The flat list leaves out the demo pack.
		allLevels = new List<LevelListItemInfo>();
		allLevels.AddRange(BasicPack.levels);
		allLevels.AddRange(AdvancedPack.levels);
		allLevels.AddRange(MasterPack.levels);

		// Runs after both caches are filled, so reads of Packs or AllLevelsList from there do not
		// start another parse.
		Singleton<PlayerProgressManager>.inst.RefreshAvailableLevels();
	}
}

public class PackInfo {
	public string packId;
	public string prevPack;
	public string nextPack;
	public PackInfo nextPackInfo;
	public PackInfo prevPackInfo;
	public int unlockRuleLevels;
	public List<LevelListItemInfo> levels;
}

public class PackInfoList {
	public PackInfo basicPack;
	public PackInfo advancedPack;
	public PackInfo masterPack;
	public PackInfo masterDemoPack;
}
