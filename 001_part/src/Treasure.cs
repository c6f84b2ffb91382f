using UnityEngine;

/// <summary>
/// One treasure of the treasury: won on its boss level, or by an event when levelTitle is empty.
/// Whether it is unlocked is kept in PlayerPrefs.
/// </summary>
public class Treasure
{
	public string treasuryId;
	public string levelTitle;
	public string titleId;
	public string descriptionId;

	private Sprite sprite;
	private Sprite bigSprite;

	public Treasure(string treasuryId, string levelTitle, Sprite sprite, Sprite bigSprite)
	{
		this.treasuryId = treasuryId;
		this.levelTitle = levelTitle;
		titleId = "treasure_" + treasuryId + "_title";
		descriptionId = "treasure_" + treasuryId + "_desc";
		this.sprite = sprite;
		this.bigSprite = bigSprite;
	}

	public bool Unlocked
	{
		get { return PlayerPrefs.GetInt("treasure_unlocked_" + treasuryId, 0) > 0; }
	}

	public void Lock()
	{
		PlayerPrefs.DeleteKey("treasure_unlocked_" + treasuryId);
	}

	public void Unlock()
	{
		PlayerPrefs.SetInt("treasure_unlocked_" + treasuryId, 1);
	}

	/// <summary>
	/// The big sprite is the finish panel's prize; everywhere else shows the small one.
	/// </summary>
	public Sprite GetTreasureSprite(bool big)
	{
		return big ? bigSprite : sprite;
	}
}
