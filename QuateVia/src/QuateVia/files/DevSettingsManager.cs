using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// Developer switches of this device, kept in PlayerPrefs ("dev_testNotices" = 1 turns notice testing on).
    /// </summary>
    public class DevSettingsManager
    {
        private const string TEST_NOTICES_KEY = "dev_testNotices";

        /// <summary>
        /// Whether the editor fetches the info notices as a build does.
        /// </summary>
        public bool TestNotices()
        {
            return PlayerPrefs.GetInt(TEST_NOTICES_KEY, 0) == 1;
        }
    }
}
