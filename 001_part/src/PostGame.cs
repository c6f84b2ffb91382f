/*
 * Init reads the current level's score, keeps the higher of it and the saved best in PlayerPrefs,
 * shows both, and logs the score to analytics.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PostGame : MonoBehaviour
{
    public Text ScoreText;
    public Text RecordText;

    private int _currentScore;

    public void Init()
    {
        _currentScore = GameManager.Instance.Level.Character.Score;
        // Saved best 12 and score 15 store and show 15; a lower score keeps 12.
        int bestScore = Mathf.Max(PlayerPrefs.GetInt("circle_best_score", 0), _currentScore);
        PlayerPrefs.SetInt("circle_best_score", bestScore);
        ScoreText.text = _currentScore.ToString();
        RecordText.text = String.Format("Your record: {0}", bestScore);

        var analyticsData = new Dictionary<string, object> {{"Score", _currentScore}};
        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "CircleFinished", analyticsData, true);
    }
}
