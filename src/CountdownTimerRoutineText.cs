using System;
using TMPro;

/// <summary>
/// A TimerRoutine that shows the time left until an end date as h:mm:ss, as PetQuestItem shows
/// its cooldown, and calls back once when the time is up.
/// </summary>
public class CountdownTimerRoutineText : TimerRoutine
{
    public TextMeshProUGUI m_text;

    /// <summary>
    /// end is compared with DateTime.UtcNow, like the game's other countdowns; the text is set at
    /// once and then every refreshRate seconds.
    /// </summary>
    public void StartTimer(DateTime end, float refreshRate, Action finished)
    {
        StartTimer(refreshRate, (elapsed) =>
        {
            TimeSpan timeRemaining = end - DateTime.UtcNow;
            if (timeRemaining.TotalSeconds <= 0)
            {
                StopTimer();
                timeRemaining = TimeSpan.Zero;
            }

            m_text.text = string.Format("{0:D1}:{1:D2}:{2:D2}", (int)timeRemaining.TotalHours, timeRemaining.Minutes, timeRemaining.Seconds);

            if (timeRemaining == TimeSpan.Zero)
                finished();
        });
    }
}
