using System.IO;
using UnityEngine;

namespace QuateVia.camera
{
    /// <summary>
    /// The screenshot that the feedback screen offers to send, kept as a PNG file under
    /// persistentDataPath.
    /// </summary>
    public static class ScreenShotTaker
    {
        public static string ScreenshotPath
        {
            get { return Path.Combine(Application.persistentDataPath, "feedback_screenshot.png"); }
        }

        /// <summary>
        /// The saved screenshot as a texture, or null when there is none.
        /// </summary>
        public static Texture2D LoadScreenshot()
        {
            if (!File.Exists(ScreenshotPath))
                return null;
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(ScreenshotPath)))
                return null;
            return texture;
        }
    }
}
