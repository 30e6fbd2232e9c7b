using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Stores objects in PlayerPrefs as JSON, with JsonUtility's field rules.
    /// </summary>
    public static class PlayerPrefsSerializer
    {
        /// <summary>
        /// Returns the default of T (null for classes) when nothing, or an empty string, is
        /// stored under the key.
        /// </summary>
        public static T Load<T>(string key)
        {
            var json = PlayerPrefs.GetString(key, "");
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonUtility.FromJson<T>(json);
        }

        /// <summary>
        /// Writes the value and saves the preferences at once. A string is stored as it is, so
        /// saving "" clears what Load returns for the key.
        /// </summary>
        public static void Save<T>(string key, T value)
        {
            PlayerPrefs.SetString(key, value is string text ? text : JsonUtility.ToJson(value));
            PlayerPrefs.Save();
        }
    }
}
