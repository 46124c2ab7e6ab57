using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued calls one after another as a coroutine on a host. Each call waits its own delay
/// after the previous call, so delays add up: steps with 0, 1 and 0.5 run at 0, 1 and 1.5 seconds.
/// A step with no delay runs in the same frame as the one before it.
/// </summary>
public class MethodSequencer
{
    private struct SequenceStep
    {
        public Action action;
        public float delay;
    }

    private Queue<SequenceStep> m_steps = new Queue<SequenceStep>();
    private bool m_isPaused;

    public void AddToQueue(Action action, float delay = 0f)
    {
        SequenceStep step = new SequenceStep();
        step.action = action;
        step.delay = delay;
        m_steps.Enqueue(step);
    }

    /// <summary>
    /// The argument is taken when the step is queued, not when it runs.
    /// </summary>
    public void AddToQueue<T>(Action<T> action, T arg, float delay = 0f)
    {
        AddToQueue(() => action(arg), delay);
    }

    public void AddToQueue<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2, float delay = 0f)
    {
        AddToQueue(() => action(arg1, arg2), delay);
    }

    /// <summary>
    /// Sends the notification through MVCApplication.Notify when its turn comes.
    /// </summary>
    public void AddNotificationToQueue(string notification, float delay = 0f)
    {
        AddToQueue(() => MVCApplication.instance.Notify(notification), delay);
    }

    /// <summary>
    /// Runs the queue on the host. Steps are taken off the queue as they run, so starting a
    /// sequence again runs only what is left or added since.
    /// </summary>
    public void StartSequence(MonoBehaviour host)
    {
        host.StartCoroutine(Co_RunSequence());
    }

    /// <summary>
    /// Holds the sequence before its next step until ResumeSequence. The tutorial queues this
    /// after a step that opens a tutorial message; TutorialMessageHUD resumes the tutorial's
    /// current sequencer when the message closes.
    /// </summary>
    public void PauseSequence()
    {
        m_isPaused = true;
    }

    public void ResumeSequence()
    {
        m_isPaused = false;
    }

    IEnumerator Co_RunSequence()
    {
        while (m_steps.Count > 0)
        {
            while (m_isPaused)
            {
                yield return null;
            }

            SequenceStep step = m_steps.Dequeue();
            if (step.delay > 0f)
            {
                yield return new WaitForSeconds(step.delay);
            }
            step.action();
        }
    }
}
