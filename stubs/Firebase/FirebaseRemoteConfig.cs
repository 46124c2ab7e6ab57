// Stand-in for Firebase Remote Config (Firebase.RemoteConfig, legacy static API): there is no Firebase project, so a fetch brings nothing and every value is the default the game set.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, object> s_Defaults = new Dictionary<string, object>();

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            s_Defaults.Clear();
            foreach (KeyValuePair<string, object> pair in defaults)
            {
                s_Defaults[pair.Key] = pair.Value;
            }
        }

        // Ends at once with nothing fetched.
        public static Task FetchAsync()
        {
            return Task.CompletedTask;
        }

        // Nothing was fetched, so nothing is activated.
        public static bool ActivateFetched()
        {
            return false;
        }

        // An unknown key gives an empty string, as Remote Config does for a key with no value.
        public static ConfigValue GetValue(string key)
        {
            object value;
            s_Defaults.TryGetValue(key, out value);
            return new ConfigValue(value == null ? string.Empty : value.ToString());
        }
    }

    public struct ConfigValue
    {
        readonly string m_Value;

        internal ConfigValue(string value)
        {
            m_Value = value;
        }

        public string StringValue
        {
            get { return m_Value; }
        }
    }
}
