/*
 * Tests the game's file layer and text helpers. It saves, damages and reads back files through
 * FileOperations and DataStorage, simulates a full disk, round-trips objects and a list of IDs
 * through GraphoSerializer, looks up translated texts with their fallback language, and splits
 * Finnish words into syllables. The constructor points Application.persistentDataPath at a fresh
 * temp folder and creates DataStorage for it. Dispose clears the path, switches the static
 * Language back to Finnish and deletes the folder. Notebook is a small IGraphoSerializable that
 * gives the serializer test an object to round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Saving and loading files, the Grapho serializer, the translated texts and the syllable
    /// division, through the game's own classes.
    /// </summary>
    public class FilesAndLanguageTests : IDisposable
    {
        /// <summary>
        /// A save object as the game's own are: it writes its fields and reads them back.
        /// </summary>
        private class Notebook : IGraphoSerializable
        {
            /// <summary>
            /// Written and read back in this order: score, the word count, then each word.
            /// </summary>
            public int score;
            public List<string> words = new List<string>();

            /// <summary>
            /// Reuses an existing ID value, since the test class has none of its own.
            /// </summary>
            public GraphoSerializableID GetSerializableID()
            {
                return GraphoSerializableID.StickerBook;
            }

            /// <summary>
            /// Layout: a 4-byte score, a 4-byte count, then each word as a BinaryWriter
            /// length-prefixed string. For score 12 and the words "kissa" and "koira", that is 4 +
            /// 4 + (1 + 5) + (1 + 5) = 20 bytes.
            /// </summary>
            public byte[] Serialize()
            {
                using (var ms = new MemoryStream())
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(score);
                    writer.Write(words.Count);
                    words.ForEach(writer.Write);
                    // Makes sure all written bytes have reached the MemoryStream before ToArray
                    // copies them.
                    writer.Flush();
                    return ms.ToArray();
                }
            }

            public void Deserialize(byte[] bytes)
            {
                using (var reader = new BinaryReader(new MemoryStream(bytes)))
                {
                    score = reader.ReadInt32();
                    // Cleared first, so a reused object does not keep its old words next to the
                    // new ones.
                    words.Clear();
                    // The count is read once, and the loop counts down from it, reading one string
                    // each time.
                    for (int n = reader.ReadInt32(); n > 0; n--) words.Add(reader.ReadString());
                }
            }
        }

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaFilesTests_" + Guid.NewGuid().ToString("N"));

        public FilesAndLanguageTests()
        {
            Application.persistentDataPath = dataPath;
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
        }

        public void Dispose()
        {
            Application.persistentDataPath = null;
            Language.SwitchLanguage(LanguageCode.fi);
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        [Fact]
        public void SaveIsReadBackADamagedSaveGivesItsBackupAndAMissingOneIsReported()
        {
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(-5, "avatarsettings.proto");
            // The first write creates the player's folders. The second write, with the default
            // flags, replaces the first, and the test below shows that the first is kept as the
            // backup.
            FileOperations.WriteBinaryFileAuto(new byte[] { 1, 2, 3 }, file, FileFlags.CreateDirs | FileFlags.FlushToDisk);
            FileOperations.WriteBinaryFileAuto(new byte[] { 4, 5, 6, 7 }, file, FileOperations.DefaultFileFlags);

            Assert.StartsWith(dataPath, file.FullName);
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, FileOperations.ReadBinaryFileBytesAuto(file));

            // A save cut short (the last byte lost) is refused, and the previous save is read.
            byte[] saved = File.ReadAllBytes(file.FullName);
            // Writes back every byte but the last over the current save.
            File.WriteAllBytes(file.FullName, new ArraySegment<byte>(saved, 0, saved.Length - 1).ToArray());
            Assert.Equal(new byte[] { 1, 2, 3 }, FileOperations.ReadBinaryFileBytesAuto(file));

            // What PlayerHandler and PlayerSelector check before they read: a fresh storage has no
            // players folder, and a save that was never written does not exist.
            FileInfo missing = DataStorage.Instance.GetUserGameFile(42, "latestplayers");
            Assert.False(missing.Exists);
            Assert.Throws<FileNotFoundException>(() => FileOperations.ReadBinaryFileBytesAuto(missing));
            Assert.False(DataStorage.Instance.GetPlayerDir(-6).Exists);
            // The backup-style name "-6.bak" parses to 0, not to -6.
            Assert.Equal(0, System.IO.StringParser.GetLong("-6.bak"));
        }

        [Fact]
        public void AFullDiskTellsTheListenerAndThrowsAHandledDiskFullException()
        {
            if (!File.Exists("/dev/full")) return; // a full device exists on Linux only
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(-7, "avatarsettings.proto");
            file.Directory.Create();
            // The save's temporary file leads to a device that is always full.
            File.CreateSymbolicLink(file.FullName + ".tmp", "/dev/full");
            // Counts how often the static DiskFullListener is called.
            int told = 0;
            Action listener = () => told++;
            FileOperations.DiskFullListener += listener;
            try
            {
                var e = Assert.Throws<DiskFullException>(
                    () => FileOperations.WriteBinaryFileAuto(new byte[64 * 1024], file, FileOperations.DefaultFileFlags));
                Assert.True(e.handled);
                Assert.Equal(1, told);
                Assert.False(File.Exists(file.FullName));
            }
            finally
            {
                // Removed in finally, because the event is static and would otherwise fire in
                // later tests.
                FileOperations.DiskFullListener -= listener;
            }
        }

        [Fact]
        public void GraphoSerializerRoundTripsASerializableObjectAndAFileOfIds()
        {
            var notebook = new Notebook { score = 12 };
            notebook.words.AddRange(new[] { "kissa", "koira" });

            Notebook read = GraphoSerializer.Deserialize<Notebook>(GraphoSerializer.Serialize(notebook));
            Assert.Equal(12, read.score);
            Assert.Equal(new[] { "kissa", "koira" }, read.words);

            // As PlayerSelector keeps its latest players.
            FileInfo file = DataStorage.Instance.GetUserGameFile(42, "latestplayers");
            // 1L << 40 is 1,099,511,627,776, beyond the int range, so the file must keep full
            // 64-bit values.
            GraphoSerializer.SerializeToBinaryFileAuto(new List<long> { -3, 7, 1L << 40 }, file);
            Assert.Equal(new List<long> { -3, 7, 1L << 40 }, GraphoSerializer.DeserializeBinaryFileAuto<List<long>>(file));
            // The file holds a list of longs, so asking for a Notebook from it is refused with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => GraphoSerializer.DeserializeBinaryFileAuto<Notebook>(file));
        }

        [Fact]
        public void LanguageGivesTheTextOfTheCurrentLanguageAndFallsBack()
        {
            Language.SwitchLanguage(LanguageCode.fi);
            // Without a second argument, the text comes from the default table; "Servers" and
            // "Quests" name other tables.
            Assert.Equal("Väärä PIN-koodi", Language.Get("wrongPINTitle"));
            Assert.Equal("Kirjaudu sisään", Language.Get("loginscreen_login", "Servers"));
            // This quest text spans three lines.
            Assert.Equal(3, Language.Get("map_hideandseek", "Quests").Split('\n').Length);

            Language.SwitchLanguage(LanguageCode.en);
            Assert.Equal("Wrong PIN code", Language.Get("wrongPINTitle"));
            // A null table name still finds the text.
            Assert.Equal("My players", Language.Get("playerGroups_defaultGroupName", null));
            // The text carries format placeholders for the found count and the total.
            Assert.Equal("Pets found: 3/10", string.Format(Language.Get("pets_FoundPetsCounter", "Quests"), 3, 10));

            // No German texts: English is used. A key with no text gives "" (EULAForm: no EULA).
            Language.SwitchLanguage(LanguageCode.de);
            Assert.Equal("Wrong PIN code", Language.Get("wrongPINTitle"));
            Assert.Equal(string.Empty, Language.Get("no_such_text", "Servers"));
        }

        [Fact]
        public void HyphenateDividesLongWordsIntoSyllablesAndLeavesTagsAlone()
        {
            // The compound word is split at every syllable, and the separator is the given string.
            Assert.Equal("len·to·ko·ne·suih·ku·tur·bii·ni", Hyphenate.AddHyphensIgnoreTags("lentokonesuihkuturbiini", "·"));
            // Text inside the color tag is split, while the tag itself is left whole. Short words
            // such as "on" and "ja" stay undivided.
            Assert.Equal("Täs·sä on <color=red>o·me·na</color>, ra·di·o ja tie·to·ko·ne.",
                Hyphenate.AddHyphensIgnoreTags("Tässä on <color=red>omena</color>, radio ja tietokone.", "·"));
        }
    }
}
