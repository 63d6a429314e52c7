using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The version of this build. buildDate is the time the build ran: the build writes it into
    /// the assembly as the metadata "BuildDate" (round-trip format, UTC). A build without it counts
    /// as built at DateTime.MinValue, so the expiry check then refuses it.
    /// </summary>
    public class VersionInfo
    {
        public const string BUILD_DATE_KEY = "BuildDate";

        private static VersionInfo _instance;

        public static VersionInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VersionInfo();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Local time of the build.
        /// </summary>
        public readonly DateTime buildDate;

        /// <summary>
        /// The version shown to the user, e.g. in the EULA.
        /// </summary>
        public readonly string versionName;

        /// <summary>
        /// The version as one growing number: major * 1000000 + minor * 1000 + build.
        /// </summary>
        public readonly int versionCode;

        public readonly string platform;

        private VersionInfo()
        {
            Assembly assembly = typeof(VersionInfo).Assembly;
            buildDate = ReadBuildDate(assembly);

            Version version = assembly.GetName().Version ?? new Version(0, 0, 0);
            versionName = string.IsNullOrEmpty(Application.version) ? version.ToString(3) : Application.version;
            versionCode = version.Major * 1000000 + version.Minor * 1000 + Math.Max(0, version.Build);
            platform = Application.platform.ToString();
        }

        private static DateTime ReadBuildDate(Assembly assembly)
        {
            foreach (AssemblyMetadataAttribute attribute in assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                DateTime date;
                if (attribute.Key == BUILD_DATE_KEY
                    && DateTime.TryParse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    return date.ToLocalTime();
                }
            }
            Debug.LogError("The build wrote no build date into the game; the build counts as expired.");
            return DateTime.MinValue;
        }

        public string BuildDateString()
        {
            return buildDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
