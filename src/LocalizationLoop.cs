/*
 * Cycles a text label through randomly chosen localization keys, showing each key once before any
 * repeats, with waitingTime seconds between changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
public class LocalizationLoop : MonoBehaviour {
    public TextMeshProUGUI textComponent;

    public List<string> localizationList = new List<string>();
    public List<string> pastText = new List<string>();
    public float waitingTime;

    // Use this for initialization
    void Start ()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
        StartCoroutine(SetText());
    }

    IEnumerator SetText()
    {
        int randomIndex = Random.Range(0, localizationList.Count);
        // Draws new random indices, one per frame, until it finds a key not shown in the current
        // cycle.
        while (pastText.Contains(localizationList[randomIndex]))
        {
            randomIndex = Random.Range(0, localizationList.Count);
            yield return null;
        }
            textComponent.text = Localization.Instance.GetText(localizationList[randomIndex]);

        pastText.Add(localizationList[randomIndex]);

        // Once every key has been shown, the history is cleared so a new cycle can begin.
        if (pastText.Count >= localizationList.Count)
        {
            pastText = new List<string>();
        }

        yield return new WaitForSeconds(waitingTime);

        // The coroutine starts a fresh copy of itself after the wait, which keeps the rotation
        // going while the object is active.
        StartCoroutine(SetText());
    }
}
