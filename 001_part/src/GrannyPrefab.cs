/*
 * Swaps the marker sprite between ahead and behind, and toggles its popup. The popup is told which
 * screen half the marker sits in, horizontally and vertically, so it can orient itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GrannyPrefab : MonoBehaviour 
{
	public Image grannyImage;
	public Sprite ahead;
	public Sprite behind;

    public GrannyPopup popup;

    public void SetGrannyAhead(bool isAhead)
    {
        if (isAhead)
        {
            grannyImage.sprite = ahead;
        }
        else
        {
            grannyImage.sprite = behind;
        }
    }

    public void ShowPopup()
    {
        popup.gameObject.SetActive(true);

        // With a null camera, the world position is treated as screen pixels, as on an overlay
        // canvas.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(null, this.transform.position);

        bool atLeft = pos.x < Camera.main.pixelWidth / 2;
        bool atTop = pos.y > Camera.main.pixelHeight / 2;

        popup.Show(atLeft, atTop);   
    }

    public void OnClick()
    {
        if (popup.gameObject.activeSelf)
        {
            popup.Close();
        }
        else
        {
            ShowPopup();
        }
    }
}
