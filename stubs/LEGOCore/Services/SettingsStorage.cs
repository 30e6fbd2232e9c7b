// Stand-in for LEGO.Core.IO.ISettingsStorage and PlayerPrefsAdapter: the SDK's key-value settings on PlayerPrefs, written for this project's callers.
using UnityEngine;

namespace LEGO.Core.IO
{
    public interface ISettingsStorage
    {
        bool HasKey(string key);
        string GetString(string key);
        void SetString(string key, string value);
        void Save();
    }

    /// <summary>Keeps the SDK's settings in PlayerPrefs.</summary>
    public class PlayerPrefsAdapter : ISettingsStorage
    {
        public bool HasKey(string key) => PlayerPrefs.HasKey(key);

        public string GetString(string key) => PlayerPrefs.GetString(key, "");

        public void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

        public void Save() => PlayerPrefs.Save();
    }
}
