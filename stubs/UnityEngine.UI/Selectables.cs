// Stand-in for UnityEngine.UI's Selectable, Button, Slider and InputField (engine UI library; not rebuilt):
// plain holders of their state (interactable, value, text) that raise their events when used.
// A tap is button.onClick.Invoke(); Button.Press() does the same for the host, but only when a real tap
// could (active, enabled, interactable).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>The graphic that shows the widget's state; when unset, the Graphic on the same object.</summary>
        public Graphic targetGraphic { get; set; }

        /// <summary>The widget's own Image (a scene's Button or InputField carries one; added here when missing).</summary>
        public Image image
        {
            get
            {
                Image img = targetGraphic as Image;
                if (img == null)
                {
                    img = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
                    targetGraphic = img;
                }
                return img;
            }
            set { targetGraphic = value; }
        }

        /// <summary>Its own flag, and no enabled CanvasGroup above it (or on it) turned interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>The host's tap: runs the onClick listeners if the button is active, enabled and interactable. True if it ran them.</summary>
        public bool Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Kept between minValue and maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>A change raises onValueChanged (setting the same text does nothing).</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (v == m_Text)
                {
                    return;
                }
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>The host's typing: sets the text (onValueChanged) and ends the edit (onEndEdit), if the field is usable.</summary>
        public bool Type(string newText)
        {
            if (!IsActive() || !IsInteractable())
            {
                return false;
            }
            text = newText;
            onEndEdit.Invoke(text);
            return true;
        }
    }
}
