/*
 * Extension methods that read a RectTransform's rect size, which is in its local space and so
 * leaves out its own and its parents' scale.
 */
using UnityEngine;

namespace Extensions
{
    /// <summary>
    /// Size of a RectTransform's rect.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rt)
        {
            return rt.rect.width;
        }

        public static float GetHeight(this RectTransform rt)
        {
            return rt.rect.height;
        }

        public static Vector2 GetSize(this RectTransform rt)
        {
            return new Vector2(rt.rect.width, rt.rect.height);
        }
    }
}
