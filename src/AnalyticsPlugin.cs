/*
 * Sends game events and error logs to Flurry. LogError matches the signature of Unity's log
 * callback and forwards only errors and exceptions. LogEvent adds the metadata version and, once
 * the app has finished starting, the player's island number.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Firebase.Analytics;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class AnalyticsPlugin : MonoBehaviour
{
    private static FlurryAnalytics m_flurry
    {
        get
        {
            return FlurryAnalytics.Instance;
        }
    }

    public static void LogError(string condition, string stacktrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            // The stack trace is split into 255-character chunks, keeping at most five. For
            // example, 600 characters give ceil(2.35) = 3 chunks: characters 0–254, 255–509 and
            // 510–599. Anything past 1275 characters is dropped.
            int maxLog = Mathf.CeilToInt(stacktrace.Length / 255f);
            maxLog = Mathf.Min(maxLog, 5);

            Dictionary<string, string> errorParams = new Dictionary<string, string>()
            {
                {"server", VersionManager.CurrentServerType.ToString()},
                {"id", GamesparksPlugin.Instance.UserID},
                {"condition", condition},
            };

            for (var i = 0; i < maxLog; i++)
            {
                errorParams.Add("stacktrace" + i, stacktrace.Substring(i * 255, Mathf.Min(stacktrace.Length - i * 255, 255)));
            }

            LogEvent("Error", errorParams);
        }
    }
    
    public static void LogEvent(string name, Dictionary<string, string> parameters)
    {
        // Changes the caller's dictionary in place; Add throws if the key is already there, so the
        // same dictionary can't be logged twice.
        parameters.Add("Metadata_Version", MetaDB.CurVersion);

        if (MVCApplication.instance && MVCApplication.instance.StartCompleted)
        {
            parameters.Add("Island", MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber.ToString());
        }

        m_flurry.LogEventWithParameters(name, parameters);
    }
}
