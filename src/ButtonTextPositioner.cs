/*
 * Moves a button's label down while it is pressed and returns it on release. Start caches the
 * RectTransform to move and its starting local position, then registers pointer-down, pointer-up
 * and pointer-exit listeners. Each listener goes on its own EventTrigger component. Exit is
 * treated like up, so dragging off the button also restores the label. No movement happens while
 * the button is not interactable.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using System;

public class ButtonTextPositioner : MonoBehaviour
{

    Button objButton;
    Text buttonText;
    RectTransform textRect;

    Vector3 originalPosition;

    public Image buttonImage;

    [SerializeField, Range(0f,1f)]
    public float distanceFromOriginalPosition = 0.2f;

    void Start()
    {
        // This must run before originalPosition is read, since it picks which RectTransform is
        // moved.
        GetRequiredComponents();
        originalPosition = textRect.localPosition;

        AddEventTriggerListener(gameObject.AddComponent<EventTrigger>(), EventTriggerType.PointerDown, SendButtonDown);
        AddEventTriggerListener(gameObject.AddComponent<EventTrigger>(), EventTriggerType.PointerUp, SendButtonUp);
        AddEventTriggerListener(gameObject.AddComponent<EventTrigger>(), EventTriggerType.PointerExit, SendButtonUp);
    }

    void GetRequiredComponents()
    {
        // With no buttonImage assigned, the first Text found among the button's children moves;
        // otherwise the assigned image moves instead.
        if(buttonImage == null)
        {
            objButton = GetComponent<Button>();
            buttonText = objButton.GetComponentInChildren<Text>();
            textRect = buttonText.GetComponent<RectTransform>();
        }
        else
        {
            objButton = GetComponent<Button>();
            textRect = buttonImage.GetComponent<RectTransform>();
        }
    }

    public void SendButtonDown(BaseEventData sd)
    {
        if (objButton.interactable)
        {
            float height = textRect.rect.height;
            // Starts from the original local position and writes a local position.
            textRect.localPosition = (originalPosition + (Vector3.down * height) * (distanceFromOriginalPosition/2));
        }
    }

    public void SendButtonUp(BaseEventData sd)
    {
        if (objButton.interactable)
        {
            textRect.localPosition = originalPosition;
        }
    }

    public static void AddEventTriggerListener(EventTrigger trigger, EventTriggerType eventType, Action<BaseEventData> callback)
    {

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback = new EventTrigger.TriggerEvent();
        // Action cannot be added to a UnityEvent directly, so its Invoke method is registered as
        // the listener.
        entry.callback.AddListener(callback.Invoke);

        trigger.triggers.Add(entry);
    }

}
