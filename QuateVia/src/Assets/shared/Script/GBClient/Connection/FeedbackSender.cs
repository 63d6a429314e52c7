using System;
using System.IO;
using System.Text;
using QuateVia;
using QuateVia.camera;
using UnityEngine.Networking;

namespace Assets.shared.Script.GBClient.Connection
{
    /// <summary>
    /// Posts the feedback form to the log server's "feedback" address (the game server's when
    /// there is no log server; with no server at all the request fails) as form fields: feedback,
    /// email, level, version, errorlog and, when asked, the saved screenshot as base64 PNG.
    /// </summary>
    public static class FeedbackSender
    {
        /// <summary>
        /// Starts the post; yield the operation and read its webRequest for the outcome.
        /// </summary>
        public static UnityWebRequestAsyncOperation SendFeedback(string feedback, string email, bool sendScreenshot, string errorLog, string levelName)
        {
            StringBuilder form = new StringBuilder();
            AddField(form, "feedback", feedback);
            AddField(form, "email", email);
            AddField(form, "level", levelName);
            AddField(form, "version", UnityEngine.Application.version);
            AddField(form, "errorlog", errorLog);
            if (sendScreenshot && File.Exists(ScreenShotTaker.ScreenshotPath))
                AddField(form, "screenshot", Convert.ToBase64String(File.ReadAllBytes(ScreenShotTaker.ScreenshotPath)));

            LaunchConfig config = LaunchConfig.Instance;
            ServerSettings server = config.LogServerSettings != null ? config.LogServerSettings : config.GameServerSettings;
            string url = server?.ServerURL.TrimEnd('/') + "/feedback";

            UnityWebRequest request = new UnityWebRequest(url, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form.ToString()));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request.SendWebRequest();
        }

        private static void AddField(StringBuilder form, string name, string value)
        {
            if (value == null)
                return;
            if (form.Length > 0)
                form.Append('&');
            form.Append(name).Append('=').Append(Uri.EscapeDataString(value));
        }
    }
}
