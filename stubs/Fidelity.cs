// Replacements for three of the maker's packages that no registry serves (Fidelity.UserSettings,
// Fidelity.VersionInfo and Fidelity.UnityMisc), with only the members that the package calls.
using System.Reflection;
using UnityEngine;

namespace Fidelity.UserSettings
{
    /* The game's settings, kept in UnityEngine.PlayerPrefs under the same keys */
    public static class PlayerPrefs
    {
        public static bool HasKey(string key)
        {
            return UnityEngine.PlayerPrefs.HasKey(key);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            UnityEngine.PlayerPrefs.SetString(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return UnityEngine.PlayerPrefs.GetInt(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            UnityEngine.PlayerPrefs.SetInt(key, value);
        }

        public static void DeleteKey(string key)
        {
            UnityEngine.PlayerPrefs.DeleteKey(key);
        }

        public static void Save()
        {
            UnityEngine.PlayerPrefs.Save();
        }
    }
}

namespace Fidelity.VersionInfo
{
    public static class VersionInformation
    {
        /* The running program's version */
        public static string Version
        {
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }
    }
}

namespace Fidelity.UnityMisc
{
    public static class Find
    {
        /* The component already on the object, else a new one */
        public static T ComponentOrCreate<T>(GameObject gameObject) where T : MonoBehaviour, new()
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
