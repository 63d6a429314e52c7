using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One item of a trial: a text (which may hold rich-text tags), an optional image and the
    /// sounds that read it aloud. The name identifies the item in the content and in the logs.
    /// </summary>
    public class TrialItem
    {
        private static readonly Regex tagPattern = new Regex("<[^>]*>");

        public string name;
        private string text;
        private string plainText;
        /// <summary>Resource path of the item's image, or null for a text-only item.</summary>
        public string Image;
        public bool isTarget;
        public ItemType itemType = ItemType.SELECTION;
        public bool canClick = true;
        /// <summary>Position in the layout grid, written by the item factory.</summary>
        public Vector2 logicalPosition;
        /// <summary>Folder of the item's sounds; the default sound folder of the game when null.</summary>
        public string SoundFolder;
        /// <summary>A sound path that overrides the one built from the folder and the name.</summary>
        public string presetSoundName;
        /// <summary>Index of this piece in the word that a word-forming trial builds, -1 if none.</summary>
        public int indexInWordFormingTarget = -1;
        /// <summary>False hides the item's background plate.</summary>
        public bool showItemBackground = true;
        private List<RandomSound> itemSounds = new List<RandomSound>();

        public TrialItem(string name, string text) : this(name, text, null)
        {
        }

        public TrialItem(string name, string text, string image)
        {
            this.name = name;
            RichText = text;
            Image = image;
        }

        /// <summary>The text as shown, with its rich-text tags.</summary>
        public string RichText
        {
            get { return text; }
            set
            {
                text = value;
                plainText = value == null ? null : tagPattern.Replace(value, string.Empty);
            }
        }

        /// <summary>The text without rich-text tags.</summary>
        public string PlainText
        {
            get { return plainText ?? string.Empty; }
        }

        /// <summary>The name written to the logs: the plain text, or the name when the text is empty.</summary>
        public string loggingName
        {
            get { return string.IsNullOrEmpty(plainText) ? name : plainText; }
        }

        public bool HasItemSound
        {
            get { return itemSounds.Count > 0; }
        }

        public RandomSound FirstItemSound
        {
            get { return itemSounds.Count > 0 ? itemSounds[0] : null; }
        }

        /// <summary>
        /// Builds the item's sound: the preset sound when set, else the sound folder and the
        /// item's plain text in lower case (as the sound files are named). A sound already built
        /// is kept unless replace is true.
        /// </summary>
        public void InitItemSound(bool replace = false)
        {
            if (itemSounds.Count > 0 && !replace)
            {
                return;
            }
            string soundPath = presetSoundName;
            if (string.IsNullOrEmpty(soundPath))
            {
                string folder = SoundFolder ?? game.GameSettings.defaultSoundFolder ?? "sound";
                if (!folder.EndsWith("/"))
                {
                    folder += "/";
                }
                soundPath = folder + PlainText.ToLowerInvariant();
            }
            itemSounds.Clear();
            itemSounds.Add(new RandomSound(soundPath));
        }

        /// <summary>
        /// Places the item's image in the folder (a name without a folder becomes
        /// "folder/name") and returns the image path, or null when the item has no image.
        /// </summary>
        public string FindImage(string folder)
        {
            if (string.IsNullOrEmpty(Image) || string.IsNullOrEmpty(folder) || Image.Contains("/"))
            {
                return Image;
            }
            Image = folder.TrimEnd('/') + "/" + Image;
            return Image;
        }

        public bool GetShowItemBackground()
        {
            return showItemBackground && itemType != ItemType.TEXT;
        }

        /// <summary>A copy with its own state; the sounds are shared, as they do not change.</summary>
        public TrialItem Clone()
        {
            TrialItem copy = (TrialItem)MemberwiseClone();
            copy.itemSounds = new List<RandomSound>(itemSounds);
            return copy;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
