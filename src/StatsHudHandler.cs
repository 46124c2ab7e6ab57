/*
 * Shows one stat row. SetupStats stores the stat and resets the value text to "0". It sets a
 * localized name from "stats_" plus the stat's name and refreshes that name on each language
 * switch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StatsHudHandler : MonoBehaviour
{
    DBData.Stats m_stats;

    public DBData.Stats Stats
    {
        get
        {
            return m_stats;
        }
    }

    public TextMeshProUGUI m_statsName;

    public TextMeshProUGUI m_statsValue;

    public void SetupStats (DBData.Stats stats)
    {
        m_stats = stats;
        m_statsValue.text = "0";
        m_statsName.text = Localization.Instance.GetText("stats_" + m_stats.ToString());
        Localization.Instance.OnLanguageSwitchEvent += delegate ()
        {
            m_statsName.text = Localization.Instance.GetText("stats_" + m_stats.ToString());
        };
    }

    public void UpdateStats (double value)
    {   
        // The value is floored before formatting, so 12.9 is formatted as 12.
        m_statsValue.text = NumberFormatter.ToFormattedString(Math.Floor(value), false);
    }
}
