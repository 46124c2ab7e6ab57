// Stand-in for Unity UI (UnityEngine.UI Selectable, Button, Toggle, Slider): state holders whose events are UnityEvents the tests can Invoke.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // The editor fills this with the Graphic on the same object when the component is added.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                    m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        // A change of state is sent to the listeners, as a click on the toggle does.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        // Kept between 0 (the minimum) and maxValue.
        public float value
        {
            get { return m_Value; }
            set { m_Value = value < 0f ? 0f : (value > m_MaxValue ? m_MaxValue : value); }
        }

        public float normalizedValue
        {
            get { return m_MaxValue == 0f ? 0f : m_Value / m_MaxValue; }
            set { this.value = value * m_MaxValue; }
        }
    }
}
