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
        /// Writes the value as JSON and saves the preferences at once.
        /// </summary>
        public static void Save<T>(string key, T value)
        {
            PlayerPrefs.SetString(key, JsonUtility.ToJson(value));
            PlayerPrefs.Save();
        }
    }
}
