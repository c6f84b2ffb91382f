using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    public Text LevelText;
    public Image Overlay;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Refreshed every frame, so Level and Character must exist whenever this object is active.
        LevelText.text = GameManager.Instance.Level.Character.Score.ToString();
    }
}
