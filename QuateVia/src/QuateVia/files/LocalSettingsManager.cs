/*
 * Reads and writes each device-wide setting straight through PlayerPrefs on every access, with no
 * cached copy, so a getter always returns the last stored value. All writes go through SetInt or
 * SetFloat, which save to disk at once. VSync is the only instance property. The volumes are
 * static and need no Instance.
 */
using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// Settings of this device rather than of a player (vsync, default volumes), kept in
    /// PlayerPrefs and saved when changed.
    /// </summary>
    public class LocalSettingsManager
    {
        private const string VSYNC_KEY = "local_vsync";
        private const string MASTER_VOLUME_KEY = "local_masterVolume";
        private const string EFFECTS_VOLUME_KEY = "local_effectsVolume";
        private const string MUSIC_VOLUME_KEY = "local_musicVolume";

        private static LocalSettingsManager _instance;

        public static LocalSettingsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocalSettingsManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// On by default; setting it also applies it to QualitySettings.
        /// </summary>
        public bool VSyncEnabled
        {
            // A missing key counts as on (default 1), and any stored value other than 1 reads as
            // off.
            get { return PlayerPrefs.GetInt(VSYNC_KEY, 1) == 1; }
            set
            {
                SetInt(VSYNC_KEY, value ? 1 : 0);
                // Only this setter applies vsync; reading the property never changes
                // QualitySettings.
                QualitySettings.vSyncCount = value ? 1 : 0;
            }
        }

        public static float DefaultMasterVolume
        {
            // A missing key reads as full volume, 1.
            get { return PlayerPrefs.GetFloat(MASTER_VOLUME_KEY, 1f); }
            set { SetFloat(MASTER_VOLUME_KEY, value); }
        }

        public static float DefaultEffectsVolume
        {
            get { return PlayerPrefs.GetFloat(EFFECTS_VOLUME_KEY, 1f); }
            set { SetFloat(EFFECTS_VOLUME_KEY, value); }
        }

        public static float DefaultMusicVolume
        {
            get { return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1f); }
            set { SetFloat(MUSIC_VOLUME_KEY, value); }
        }

        private static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        private static void SetFloat(string key, float value)
        {
            // Volumes set here are kept in 0..1; for example, 1.5 is stored as 1 and -0.2 as 0.
            PlayerPrefs.SetFloat(key, Mathf.Clamp01(value));
            PlayerPrefs.Save();
        }
    }
}
