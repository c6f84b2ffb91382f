using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives a group of texts (button labels of one screen) the same font size: the smallest of them.
/// </summary>
public class TextEqualer : MonoBehaviour
{
    public Text[] texts;

    public void EqualTexts()
    {
        int size = int.MaxValue;
        foreach (Text text in texts)
        {
            size = Mathf.Min(size, text.fontSize);
        }
        foreach (Text text in texts)
        {
            text.fontSize = size;
        }
    }
}
