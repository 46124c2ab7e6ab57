/*
 * A periodic timer component that reports, every refreshRate seconds, how many wall-clock seconds
 * have passed since the previous report. CreateTimer adds it to a game object and starts it. The
 * coroutine is launched through shopController.ExecuteAfterActive, and StopTimer ends it.
 */
using System;
using System.Collections;
using UnityEngine;

public class TimerRoutine : MonoBehaviour
{
    public static TimerRoutine CreateTimer(GameObject gameObject, float refreshRate, Action<float> elapsedSeconds)
    {
        TimerRoutine timer = gameObject.AddComponent<TimerRoutine>();
        timer.StartTimer(refreshRate, elapsedSeconds);
        return timer;
    }

    bool increasing = false;
    DateTime pausedDateTime;

    DateTime m_startTime;
    bool      m_running = false;
    public void StartTimer(float refreshRate, Action<float> elapsedSeconds)
    {
        StopAllCoroutines();

        // The first report is measured from this moment, so it includes any delay before the
        // coroutine starts.
        m_startTime = DateTime.Now;

        MVCApplication.instance.controller.shopController.ExecuteAfterActive(gameObject, () =>
        {
            StartCoroutine(Routine(refreshRate, elapsedSeconds));
        });
    }

    IEnumerator Routine(float refreshRate, Action<float> elapsedSeconds)
    {
        m_running = true;
        
        var refreshRateSpan = new TimeSpan(0, 0, 0, 0, (int)(refreshRate * 1000));

        DateTime prevDate = m_startTime;

        while (m_running)
        {
            var now = DateTime.Now;

            var elapsed = now - prevDate;

            elapsedSeconds(((float)elapsed.TotalMilliseconds) / 1000f);

            // Reset after the callback returns, so time spent inside the callback is not counted
            // in the next report.
            prevDate = DateTime.Now;

            yield return new WaitForSeconds(refreshRate);
        }
    }


    public void StopTimer()
    {
        StopAllCoroutines();

        m_running = false;
    }
}
