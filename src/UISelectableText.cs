/*
 * Cycles a label through a list of strings with next and previous buttons, wrapping at both ends.
 * Each step raises OnChangeEvent with the newly shown string and plays a button sound. Setup sets
 * the starting entry without raising the event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISelectableText : MonoBehaviour
{
    public delegate void OnChange(string text);
    public event OnChange OnChangeEvent;

    public string Selected
    {
        get
        {
            // Returns an empty string while the list is empty.
            if (Texts.Count > 0)
                return Texts[index];

            return String.Empty;
        }
    }

    public List<string> Texts = new List<string>();

    public Button m_nextButton;
    public Button m_prevButton;
    public TextMeshProUGUI m_text;

    int index = 0;

    void Awake()
    {
        m_nextButton.onClick.AddListener(() =>
        {
            Next();
        });

        m_prevButton.onClick.AddListener(() =>
        {
            Previous();
        });
    }

    public void Setup(int initialIndex = 0)
    {
        // initialIndex is used as given; when the list is non-empty, an index outside it throws.
        index = initialIndex;
        if (Texts.Count > 0)
            m_text.text = Texts[initialIndex];
        else
            m_text.text = String.Empty;
    }

    void Next()
    {
        if (Texts.Count <= 0)
            return;

        index++;

        // With three texts, Next wraps index 2 to 0 and Previous wraps 0 to 2; on an empty list
        // both return early without sound or event.
        if (index >= Texts.Count)
            index = 0;

        m_text.text = Texts[index];

        if (OnChangeEvent != null)
            OnChangeEvent(Texts[index]);

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
    }

    void Previous()
    {
        if (Texts.Count <= 0)
            return;

        index--;

        if (index < 0)
            index = Texts.Count - 1;

        m_text.text = Texts[index];

        if (OnChangeEvent != null)
            OnChangeEvent(Texts[index]);

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
    }

}
