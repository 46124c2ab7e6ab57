// Stand-in for Firebase Analytics (Firebase.Analytics): every event, user property and screen is written with Debug.Log; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        // Firebase's standard event and parameter names.
        public const string EventAppOpen = "app_open";
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string ParameterItemName = "item_name";
        public const string ParameterStartDate = "start_date";
        public const string ParameterValue = "value";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";

        /// <summary>
        /// Event names are not checked here; Firebase refuses names that are longer than 40
        /// characters, hold anything but letters, digits and underscores, or do not start with a
        /// letter.
        /// </summary>
        public static void LogEvent(string name)
        {
            Debug.Log("Firebase event " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            List<string> texts = new List<string>();
            foreach (Parameter parameter in parameters)
            {
                texts.Add(parameter.ToString());
            }
            Debug.Log("Firebase event " + name + " {" + string.Join(", ", texts) + "}");
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Firebase user property " + name + " = " + property);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("Firebase screen " + screenName + " (" + screenClass + ")");
        }
    }

    public class Parameter
    {
        readonly string m_Name;
        readonly object m_Value;

        public Parameter(string parameterName, string parameterValue)
        {
            m_Name = parameterName;
            m_Value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            m_Name = parameterName;
            m_Value = parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            m_Name = parameterName;
            m_Value = parameterValue;
        }

        public override string ToString()
        {
            return m_Name + "=" + m_Value;
        }
    }
}
