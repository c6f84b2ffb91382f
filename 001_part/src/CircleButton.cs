/*
 * Gives this graphic its own material copy with circle shader values scaled by the RectTransform
 * width.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleButton : MonoBehaviour
{
    public Color Color;
    public Color BackgroundColor;

    private void Start()
    {
        RectTransform rt = GetComponent<RectTransform>();
        float radius = rt.sizeDelta.x;
        // Width 100 at local position (30,40) gives _Radius 0.5 and _X, _Y of -0.3, -0.4.
        float relativeRadius = rt.localPosition.magnitude / radius;
        Vector3 relativePosition = -rt.localPosition / radius;

        Graphic graphic = GetComponent<Graphic>();
        // Copying keeps other graphics sharing the original material unchanged.
        Material material = new Material(graphic.material);
        material.SetFloat("_Radius", relativeRadius);
        material.SetFloat("_X", relativePosition.x);
        material.SetFloat("_Y", relativePosition.y);
        material.SetColor("_CircleColor", Color);
        material.SetColor("_Color", BackgroundColor);
        graphic.material = material;
    }

    private void Update()
    {
    }
}
