/*
 * Builds a semicolon-separated table with one line per player of the current user and writes it to
 * a time-stamped file in the exports folder under persistentDataPath. ExportProfiles walks every
 * player group, skips players already written, and asks GetProfileLine for each line.
 * GetProfileLine loads a player's progress, analysis data and overview from local storage when
 * they are not loaded yet, and Escape quotes the text fields. With no current user nothing is
 * written and null is returned; an exception while writing is logged and also gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Writes the profiles of the current user's players (ID, name, research code, play and
    /// level times, levels played and passed, correct answers) as a CSV file under
    /// persistentDataPath/exports, for research use.
    /// </summary>
    public static class ProfileExporter
    {
        public const string EXPORT_DIR = "exports";

        /// <summary>
        /// Exports the profiles and returns the file written (null when nothing was written);
        /// with notifyUser, a dialog tells where the file is.
        /// </summary>
        public static FileInfo ExportProfiles(bool notifyUser = true)
        {
            User user = UserHandler.Instance.CurrentUser;
            if (user == null)
            {
                return null;
            }

            StringBuilder csv = new StringBuilder();
            // The column order here must match the order of the array built in GetProfileLine.
            csv.AppendLine("playerID;name;researchCode;created;lastPlayed;playTimeSeconds;levelTimeSeconds;levelsTried;levelsPassed;correctPercentage");
            // A player can belong to several groups, so IDs already written are remembered to keep
            // one line per player.
            List<long> exported = new List<long>();
            foreach (PlayerGroup group in user.GetAllPlayerGroups())
            {
                foreach (Player player in group.iterablePlayers)
                {
                    if (exported.Contains(player.playerID))
                    {
                        continue;
                    }
                    exported.Add(player.playerID);
                    csv.AppendLine(GetProfileLine(player));
                }
            }

            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(Application.persistentDataPath, EXPORT_DIR));
                dir.Create();
                // The name holds the user ID and the local time to the second, so two exports
                // within the same second get the same name and the later one overwrites the
                // earlier.
                FileInfo file = new FileInfo(Path.Combine(dir.FullName,
                    "profiles_" + user.UserID + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv"));
                File.WriteAllText(file.FullName, csv.ToString(), Encoding.UTF8);
                Debug.Log("Exported " + exported.Count + " player profiles to " + file.FullName);
                if (notifyUser)
                {
                    // The dialog appears only after the file was written, since any exception
                    // skips to the catch.
                    MenuManager.Instance.ShowMessageDialog("Profiles exported", file.FullName, null);
                }
                return file;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static string GetProfileLine(Player player)
        {
            // The overview and analysis data are read below, so missing ones are loaded here; they
            // stay loaded on the player afterwards.
            if (player.progress == null)
            {
                player.LoadLocalPlayerProgress();
            }
            if (player.analysisData == null)
            {
                player.LoadLocalAnalysisData();
            }
            if (player.progressOverview == null)
            {
                player.LoadLocalProgressOverview(false);
            }
            // Invariant culture keeps numbers and dates the same on every device, for example 75.3
            // instead of a comma decimal.
            CultureInfo c = CultureInfo.InvariantCulture;
            DateTime lastPlayed = player.progressOverview.lastPlayedTimeStamp;
            return string.Join(";", new string[]
            {
                player.playerID.ToString(c),
                Escape(player.playerName),
                Escape(player.ResearchCode),
                player.createdTimeStamp.ToString("yyyy-MM-dd", c),
                lastPlayed == DateTime.MinValue ? string.Empty : lastPlayed.ToString("yyyy-MM-dd HH:mm", c),
                ((long)player.analysisData.TotalGameTimeSeconds).ToString(c),
                player.progressOverview.totalLevelTime.ToString(c),
                player.playedLevels.GetTimesTriedAllLevels().ToString(c),
                player.playedLevels.GetTimesPassed().ToString(c),
                (BasePlayerStatsProvider.GetCorrectFraction(player) * 100f).ToString("0.0", c)
            });
        }

        /// <summary>
        /// Wraps text in quotes and doubles inner quotes, so a name like Ann "A" becomes "Ann
        /// ""A""" and a semicolon inside it does not split the cell; null or empty gives an empty
        /// unquoted cell.
        /// </summary>
        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
