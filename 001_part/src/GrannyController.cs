/*
 * Keeps a per-pack level index for a "granny" marker in PlayerPrefs under "granny_progress_lev_" +
 * packId, and draws that marker on the level menu. Awake seeds the Basic, Advanced and Master
 * packs once per controller instance. UpdateGrannyProgress nudges one pack forward after a level
 * is completed. ShowGranny reads the stored index, places a fresh marker under the menu's content
 * holder next to that level's image, and marks it ahead of or behind the player's completed count.
 * TransferedProgressCorrection overwrites all three indices near the player's count.
 */
using UnityEngine;

public class GrannyController : Singleton<GrannyController>
{
    public GameObject grannyPrefabUp;
    public GameObject grannyPrefabDown;

    /// <summary>
    /// The marker currently shown; ShowGranny destroys it before making a new one, so at most one
    /// exists at a time.
    /// </summary>
    private GameObject granny;

    /// <summary>
    /// Set by ShowGranny before GetGrannyPosition reads it, so that call order must hold.
    /// </summary>
    private int actualGrannyLevel;

    private bool grannyInited = false;
    /// <summary>
    /// Limits the automatic popup to the first ShowGranny call of this instance; after that it
    /// opens only when the marker is clicked.
    /// </summary>
    private bool grannyPopupShown = false;

    void Awake()
    {
        if (Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(Singleton<LevelSerialization>.inst.BasicPack).Count < 0)
        {
            return;
        }

        if (!grannyInited)
        {
            SetInitialGrannyLev(Singleton<LevelSerialization>.inst.BasicPack);
            SetInitialGrannyLev(Singleton<LevelSerialization>.inst.AdvancedPack);
            SetInitialGrannyLev(Singleton<LevelSerialization>.inst.MasterPack);

            grannyInited = true;
        }
    }

    /// <summary>
    /// Moves a stored index forward by a random step or, with no stored key, starts at 3 for the
    /// Basic pack and 0 for the others, then writes the result back.
    /// </summary>
    void SetInitialGrannyLev(PackInfo pack)
    {
        int lev = 0;

        if (PlayerPrefs.HasKey("granny_progress_lev_" + pack.packId))
        {
            int grannylev = PlayerPrefs.GetInt("granny_progress_lev_" + pack.packId);
            int playerlev = Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(pack).Count;

            // Random.Range with ints excludes the upper bound. Example: stored 3 and 15 completed
            // gives 3 + 8 < 15, so the step is 2 to 4.
            if (grannylev + 8 < playerlev)
            {
                lev = grannylev + Random.Range(2, 5);
            }
            else if (grannylev < playerlev + 8)
            {
                lev = grannylev + Random.Range(0, 3);
            }
            else
            {
                lev = grannylev + Random.Range(0, 2);
            }
        }
        else
        {
            if (pack.packId == Singleton<LevelSerialization>.inst.BasicPack.packId)
            {
                lev = 3;
            }
            else
            {
                lev = 0;
            }
        }

        // Keeps the index on an existing level of the pack.
        lev = Mathf.Clamp(lev, 0, pack.levels.Count - 1);

        if (lev >= pack.levels.Count)
        {
            lev = pack.levels.Count - 1;
        }

        PlayerPrefs.SetInt("granny_progress_lev_" + pack.packId, lev);
    }

    //call after level complete
    public void UpdateGrannyProgress(string packId)
    {
        // A missing key reads as 0 here.
        int grannyProgressLev = PlayerPrefs.GetInt("granny_progress_lev_" + packId);

        // When the marker is more than 8 levels ahead, the step is 0 or 1; otherwise it is 0 to 2.
        if (grannyProgressLev - Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(Singleton<LevelsMenuView>.inst.currentPack).Count > 8)
        {
            grannyProgressLev += Random.Range(0, 2);
        }
        else
        {
            grannyProgressLev += Random.Range(0, 3);
        }

        PackInfo pack = Singleton<LevelSerialization>.inst.FindPackById(packId);

        // Only the upper cap is needed, since the steps are never negative.
        if (grannyProgressLev >= pack.levels.Count)
        {
            grannyProgressLev = pack.levels.Count - 1;
        }

        PlayerPrefs.SetInt("granny_progress_lev_" + packId, grannyProgressLev);
    }

    private Vector2 GetGrannyPosition(bool isDown)
    {
        // The offsets are in the content holder's local space: the down prefab sits 150 below the
        // level image and the up prefab 110 above it.
        Vector2 position = Singleton<LevelsMenuView>.inst.GetLevelImagePosition(actualGrannyLevel);

        if (isDown)
        {
            position += new Vector2(-10, -150);
        }
        else
        {
            position += new Vector2(-10, 110);
        }

        return position;
    }

    public void ShowGranny(string packId)
    {
        if (Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(Singleton<LevelSerialization>.inst.BasicPack).Count < 0)
        {
            return;
        }

        if (granny != null)
        {
            GameObject.DestroyImmediate(granny);
        }

        actualGrannyLevel = PlayerPrefs.GetInt("granny_progress_lev_" + packId);
        // The down variant is used at indices 5, 11, 17 and so on, where index + 1 is a multiple
        // of 6.
        bool isDown = (actualGrannyLevel != 0 && (actualGrannyLevel + 1) % 6 == 0);

        if (isDown)
        {
            granny = GameObject.Instantiate(grannyPrefabDown) as GameObject;
        }
        else
        {
            granny = GameObject.Instantiate(grannyPrefabUp) as GameObject;
        }

        granny.transform.SetParent(Singleton<LevelsMenuView>.inst.contentHolder.gameObject.transform);
        granny.transform.localPosition = GetGrannyPosition(isDown);
        // SetParent keeps the world scale by default, so the scale is reset to match the holder.
        granny.transform.localScale = Vector2.one;

        // Example: index 4 with 4 levels completed gives 5 > 4, so the marker is ahead; with 5
        // completed it is behind.
        if ((actualGrannyLevel + 1) > Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(Singleton<LevelsMenuView>.inst.currentPack).Count)
        {
            granny.GetComponent<GrannyPrefab>().SetGrannyAhead(true);
        }
        else
        {
            granny.GetComponent<GrannyPrefab>().SetGrannyAhead(false);
        }

        if (!grannyPopupShown)
        {
            granny.GetComponent<GrannyPrefab>().ShowPopup();
            grannyPopupShown = true;
        }
    }

    public void TransferedProgressCorrection()
    {
        PackInfo pack = Singleton<LevelSerialization>.inst.BasicPack;
        // The spread is -3 to 3 for Basic, -2 to 2 for Advanced and -1 to 1 for Master, each
        // clamped to a valid level index.
        PlayerPrefs.SetInt("granny_progress_lev_" + pack.packId, Mathf.Clamp(Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(pack).Count + Random.Range(-3, 4), 0, pack.levels.Count - 1));

        pack = Singleton<LevelSerialization>.inst.AdvancedPack;
        PlayerPrefs.SetInt("granny_progress_lev_" + pack.packId, Mathf.Clamp(Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(pack).Count + Random.Range(-2, 3), 0, pack.levels.Count - 1));

        pack = Singleton<LevelSerialization>.inst.MasterPack;
        PlayerPrefs.SetInt("granny_progress_lev_" + pack.packId, Mathf.Clamp(Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(pack).Count + Random.Range(-1, 2), 0, pack.levels.Count - 1));
    }
}
