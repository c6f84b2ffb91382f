// Stand-in of Unity's UI components (UnityEngine.UI, UnityEngine.Events, CanvasGroup): they hold
// their state (texts, sprites, colours, listeners); nothing is drawn. A UnityEvent keeps the
// listeners a scene wires in (persistent: a target object, a method name and an argument) and the
// ones the code adds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private class Persistent
        {
            public Object target;
            public string method;
            public object argument;
        }

        private List<Persistent> persistent = new List<Persistent>();
        private List<UnityAction> runtime = new List<UnityAction>();

        /// <summary>What the scene wires in: on Invoke, target's public method is called.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistent.Add(new Persistent { target = target, method = methodName, argument = argument });
        }

        public int GetPersistentEventCount() { return persistent.Count; }

        public Object GetPersistentTarget(int index) { return persistent[index].target; }

        public string GetPersistentMethodName(int index) { return persistent[index].method; }

        public object GetPersistentArgument(int index) { return persistent[index].argument; }

        public void AddListener(UnityAction call) { runtime.Add(call); }

        /// <summary>Removes the listeners added from code only, as in Unity.</summary>
        public void RemoveAllListeners() { runtime.Clear(); }

        public void Invoke()
        {
            foreach (var p in persistent.ToArray())
            {
                if (p.target == null) continue;
                var method = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == p.method && m.GetParameters().Length == (p.argument == null ? 0 : 1));
                Host.Guard(() => method.Invoke(p.target, p.argument == null ? null : new[] { p.argument }));
            }
            foreach (var call in runtime.ToArray()) Host.Guard(() => call());
        }

        internal UnityEvent CloneFor(Func<Object, Object> remap)
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.persistent = persistent.Select(p => new Persistent { target = remap(p.target), method = p.method, argument = p.argument }).ToList();
            copy.runtime = new List<UnityAction>();
            return copy;
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private static readonly Material defaultMaterial = new Material("Default UI Material");

        public Color color = Color.white;
        private Material graphicMaterial;

        public Material material
        {
            get { return graphicMaterial ?? defaultMaterial; }
            set { graphicMaterial = value; }
        }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>The alpha the graphic fades to; nothing is drawn, so it is only kept.</summary>
        public float crossFadeAlpha = 1;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 40;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;

        /// <summary>
        /// Unity returns targetGraphic as an Image and lets it be set; here it is read-only and is
        /// the first Image on the same GameObject.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
        /// <summary>
        /// Unity copies the field's text into this component; this stub never touches it.
        /// </summary>
        public Text textComponent;
    }

    public class ScrollRect : Behaviour
    {
        /// <summary>
        /// Only stored: setting it moves no content, unlike Unity's ScrollRect.
        /// </summary>
        public float verticalNormalizedPosition;
    }
}
