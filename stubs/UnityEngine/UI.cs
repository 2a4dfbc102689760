/*
 * Stand-in for Unity's UI and event packages (UnityEngine.UI, UnityEngine.Events) and for
 * TextMesh Pro (TMPro): components that hold what the menu sets on them; a button's click event
 * calls its listeners when invoked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public bool raycastTarget = true;
        /// <summary>
        /// Colour starts as all zeros in this stub, unlike Unity's Graphic, which starts white.
        /// </summary>
        public Color color;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None }

        public Graphic targetGraphic;
        /// <summary>
        /// Transition defaults to None here, unlike Unity's Selectable, which starts with a colour
        /// tint.
        /// </summary>
        public Transition transition;
        public Navigation navigation;
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public enum FontStyles { Normal, Bold }

    public enum TextAlignmentOptions { Center }

    public sealed class TMP_FontAsset : Object
    {
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool extraPadding;
    }
}
