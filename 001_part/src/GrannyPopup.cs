/*
 * Shows a speech popup with a random localized phrase that can be mirrored horizontally or
 * vertically. Show flips the popup with negative scale, applies the same scale to the text and
 * mirrors the cross position from the position captured in Awake. GetGrannyPhrase compares a
 * stored progress count with the pack's current completed count to choose between win and lose
 * phrases, which PrepareGrannyPhrases appends to the base phrases.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GrannyPopup : MonoBehaviour {

    public Text messageText;
    public Image cross;

    private Vector2 crossInitPos;

    private List<string> grannyPhrases = new List<string>();
    private bool? grannyWin;

    private void Awake()
    {
        // Captured once, so repeated flips are always computed from the original position rather
        // than accumulating.
        crossInitPos = cross.rectTransform.anchoredPosition;
        messageText.font = ApplicationController.inst.ActualFont;
    }

    public void Show(bool flipX, bool flipY)
    {
        gameObject.SetActive(true);

        float scaleX = flipX ? -1 : 1;
        float scaleY = flipY ? -1 : 1;
        gameObject.transform.localScale = new Vector2(scaleX, scaleY);
        messageText.transform.localScale = new Vector2(scaleX, scaleY);

        messageText.text = GetGrannyPhrase();

        // Mirrors by sign: an initial position of (40, 20) shown with flipX becomes (-40, 20).
        cross.rectTransform.anchoredPosition = new Vector2(crossInitPos.x * scaleX, crossInitPos.y * scaleY);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    private void PrepareGrannyPhrases(bool win)
    {
        grannyPhrases.Clear();
        grannyPhrases.AddRange(Localization.GetStringsList("game_baseGrannyPhrases"));
        if (win)
        {
            grannyPhrases.AddRange(Localization.GetStringsList("game_winGrannyPhrases"));
        }
        else
        {
            grannyPhrases.AddRange(Localization.GetStringsList("game_loseGrannyPhrases"));
        }
    }

    private string GetGrannyPhrase()
    {
        int lvlCompletedInPack = PlayerPrefs.GetInt("granny_progress_lev_" + LevelsMenuView.inst.currentPack.packId);
        // Win when the current count is at most the stored one: stored 3 and current 3 gives 4 >
        // 3, a win; current 4 gives 4 > 4, a loss.
        bool isWin = lvlCompletedInPack + 1 > PlayerProgressManager.inst.LevelsCompletedInPack(LevelsMenuView.inst.currentPack).Count;

        if (grannyWin == null || grannyWin.Value != isWin)
        {
            PrepareGrannyPhrases(isWin);
        }

        // Random.Range with integers excludes the maximum, so the index stays in range; the phrase
        // list must not be empty.
        return grannyPhrases[Random.Range(0, grannyPhrases.Count)];
    }
}
