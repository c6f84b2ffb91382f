using UnityEngine;

/// <summary>
/// On the first launch of this version, takes over the progress an earlier version of the game
/// left in PlayerPrefs: the number of levels completed in each pack. The levels are completed in
/// pack order, the rival is placed near the player, and the old keys are removed.
/// </summary>
public class TransferProgressFlow : Singleton<TransferProgressFlow>
{
	private const string OldProgressKey = "pack_progress_";

	public void TransferProgress()
	{
		bool transferred = false;
		foreach (PackInfo pack in Singleton<LevelSerialization>.inst.Packs)
		{
			if (!PlayerPrefs.HasKey(OldProgressKey + pack.packId))
				continue;

			Singleton<PlayerProgressManager>.inst.CompleteLevelsBatch(pack, PlayerPrefs.GetInt(OldProgressKey + pack.packId));
			PlayerPrefs.DeleteKey(OldProgressKey + pack.packId);
			transferred = true;
		}

		if (transferred)
		{
			Singleton<GrannyController>.inst.TransferedProgressCorrection();
			Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "ProgressTransferred", true);
		}
	}
}
