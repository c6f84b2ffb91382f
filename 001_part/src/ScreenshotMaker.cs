using UnityEngine;

/// <summary>
/// Captures the part of the screen to be shared: the board of a finished level, or the treasury's
/// treasures.
/// </summary>
public class ScreenshotMaker : Singleton<ScreenshotMaker>
{
    public Texture2D finishedLevelTex;

    public void MakeLevelScreenshot()
    {
        Capture(Singleton<GameBoard>.inst.background.rectTransform);
    }

    public void MakeTreasuryScreenshot()
    {
        Capture((RectTransform)Singleton<TreasuryView>.inst.imagesContainer.transform);
    }

    /// <summary>
    /// Reads the screen pixels under the area, clamped to the screen.
    /// </summary>
    private void Capture(RectTransform area)
    {
        Vector3 scale = area.lossyScale;
        Vector2 center = RectTransformUtility.WorldToScreenPoint(null, area.position);
        float width = Mathf.Clamp(area.rect.width * scale.x, 1, Screen.width);
        float height = Mathf.Clamp(area.rect.height * scale.y, 1, Screen.height);
        float x = Mathf.Clamp(center.x - width / 2, 0, Screen.width - width);
        float y = Mathf.Clamp(center.y - height / 2, 0, Screen.height - height);

        finishedLevelTex = new Texture2D((int)width, (int)height);
        finishedLevelTex.ReadPixels(new Rect(x, y, width, height), 0, 0);
        finishedLevelTex.Apply();
    }
}
