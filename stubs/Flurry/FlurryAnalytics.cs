// Stand-in for Flurry Analytics (FlurryAnalytics): each event and its parameters are written with Debug.Log; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAnalytics
{
    static FlurryAnalytics s_Instance;

    public static FlurryAnalytics Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new FlurryAnalytics();
            }
            return s_Instance;
        }
    }

    public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
    {
        List<string> texts = new List<string>();
        foreach (KeyValuePair<string, string> pair in parameters)
        {
            texts.Add(pair.Key + "=" + pair.Value);
        }
        Debug.Log("Flurry event " + eventName + " {" + string.Join(", ", texts) + "}");
    }
}
