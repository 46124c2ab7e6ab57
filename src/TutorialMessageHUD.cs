/*
 * Tutorial speech panel that shows a queue of messages one at a time. Opening it copies the list
 * and shows the first entry. A timer coroutine then makes the panel clickable after 0.75 seconds
 * and moves to the next message after timeToClose more seconds. When the queue is empty, the panel
 * hides, resumes the tutorial manager's current sequence and runs any callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;

public class TutorialMessageHUD : MonoBehaviour
{
    public SkeletonGraphic tutorialMessageSpine;
    public TextMeshProUGUI messageTextCompoment;
    public List<string> messageTextList;
    System.Action callbackAction;
    Button button;
    IEnumerator closeTimerRoutine;
    [HideInInspector]
    float timeToClose = 10f;
    float defaultTimeToClose = 10f;

    /// <summary>
    /// This overload clears any callback left over from an earlier open.
    /// </summary>
    public void OpenTutorialMessage(List<string> textList)
    {
        SetupTexts(textList);
        SetMessageText();
        ExtensionMethods.Activate(gameObject);
        closeTimerRoutine = Co_CloseTimer();
        StartCoroutine(closeTimerRoutine);

        callbackAction = null;
    }

    public void OpenTutorialMessage(List<string> textList, System.Action callbackAction)
    {
        SetupTexts(textList);
        SetMessageText();
        gameObject.SetActive(true);
        closeTimerRoutine = Co_CloseTimer();
        StartCoroutine(closeTimerRoutine);
        this.callbackAction = callbackAction;
    }

    /// <summary>
    /// A copy is made so that removing shown entries does not change the caller's list.
    /// </summary>
    private void SetupTexts(List<string> textList)
    {
        messageTextList = new List<string>();
        for (int i = 0; i < textList.Count; i++)
        {
            messageTextList.Add(textList[i]);
        }
    }

    public void SetMessageText()
    {
        if (!button)
        {
            button = GetComponent<Button>();
        }
        // The panel is made unclickable each time a message appears, so a quick click cannot skip
        // text before the timer enables it again.
        button.interactable = false;
        // The shown entry is taken off the front of the queue, so the remaining count tells
        // CheckForTextOver whether more messages are waiting.
        messageTextCompoment.text = messageTextList[0];
        messageTextList.RemoveAt(0);
    }

    IEnumerator Co_CloseTimer()
    {
        yield return new WaitForSeconds(0.75f);
        if (!button)
        {
            button = GetComponent<Button>();
        }
        button.interactable = true;
        yield return new WaitForSeconds(timeToClose);
        CheckForTextOver();
    }

    /// <summary>
    /// Runs on a click or when the timer expires. It stops the current timer so that only one timer
    /// runs for each message, then shows the next message or closes.
    /// </summary>
    public void CheckForTextOver()
    {
        StopCoroutine(closeTimerRoutine);
        if (messageTextList.Count > 0)
        {
            SetMessageText();
            closeTimerRoutine = Co_CloseTimer();
            StartCoroutine(closeTimerRoutine);
        }
        else
        {
            CloseTutorialMessage();
        }
    }

    public void CloseTutorialMessage()
    {
        TutorialManager manager = FindObjectOfType<TutorialManager>();
        ExtensionMethods.Deactivate(gameObject);
        if (closeTimerRoutine != null)
        {
            StopCoroutine(closeTimerRoutine);
        }
        // The sequence is resumed only when a tutorial manager with an active sequencer exists;
        // the callback runs after that.
        if (manager && manager._currentSequencer != null)
        {
            manager._currentSequencer.ResumeSequence();
        }
        if (callbackAction != null)
        {
            callbackAction();
        }
    }
}
