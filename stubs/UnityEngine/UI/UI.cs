// Stand-in for Unity's UI components (UnityEngine.UI Graphic/Text/Image/Selectable/Button/InputField/Scrollbar; UnityEngine Canvas/CanvasGroup): plain data holders, no rendering or layout.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>No layout is computed, so there is nothing to update.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        /// <summary>A UI object's transform is its RectTransform.</summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        float m_FillAmount = 1f;

        /// <summary>Clamped to 0..1, as in Unity.</summary>
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>A click is a caller invoking onClick; nothing checks interactable here.</summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        /// <summary>Typing is a caller setting text and then invoking onEndEdit with it.</summary>
        public string text = "";

        /// <summary>Settable here (read-only in Unity): a caller sets it in place of keyboard focus.</summary>
        public bool isFocused { get; set; }

        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        /// <summary>Clamped to 0..1; as in Unity, a change raises onValueChanged with the new value.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float previous = m_Value;
                m_Value = Mathf.Clamp01(value);
                if (previous != m_Value)
                    onValueChanged.Invoke(m_Value);
            }
        }
    }
}
