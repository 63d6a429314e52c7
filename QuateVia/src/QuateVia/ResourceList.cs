using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Finds the game's resources by name. A bare file name is looked up in the resource index
    /// "resourcelist" (one Resources path per line, '#' lines are comments), which gives the
    /// path of that file; any other name is taken as a Resources path. A file extension is
    /// dropped, as Resources wants. Loaded texts and sprites are kept.
    /// </summary>
    public class ResourceList
    {
        public const string INDEX_RESOURCE = "resourcelist";

        private static ResourceList instance;

        private readonly Dictionary<string, string> pathsByName = new Dictionary<string, string>();
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public static ResourceList Instance
        {
            get
            {
                if (instance == null)
                {
                    ForceInit();
                }
                return instance;
            }
        }

        /// <summary>
        /// (Re)reads the resource index now, so the first lookup does not have to.
        /// </summary>
        public static void ForceInit()
        {
            var list = new ResourceList();
            TextAsset index = Resources.Load<TextAsset>(INDEX_RESOURCE);
            if (index != null && index.text != null)
            {
                foreach (string rawLine in index.text.Split('\n'))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    string path = StripExtension(line);
                    list.pathsByName[Path.GetFileName(path)] = path;
                }
            }
            instance = list;
        }

        /// <summary>
        /// The text of the named text resource, or null when there is none.
        /// </summary>
        public string GetText(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (texts)
            {
                string text;
                if (!texts.TryGetValue(name, out text))
                {
                    TextAsset asset = Load<TextAsset>(name);
                    text = asset != null && !string.IsNullOrEmpty(asset.text) ? asset.text : null;
                    texts[name] = text;
                }
                return text;
            }
        }

        /// <summary>
        /// The named sprite, or null when there is none.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Sprite sprite;
            if (!sprites.TryGetValue(name, out sprite))
            {
                sprite = Load<Sprite>(name);
                sprites[name] = sprite;
            }
            return sprite;
        }

        private T Load<T>(string name) where T : Object
        {
            string path = StripExtension(name.Replace('\\', '/'));
            string indexedPath;
            if (path.IndexOf('/') < 0 && pathsByName.TryGetValue(path, out indexedPath))
            {
                path = indexedPath;
            }
            T asset = Resources.Load<T>(path);
            if (asset == null)
            {
                Debug.LogWarning("Resource not found: " + name);
            }
            return asset;
        }

        private static string StripExtension(string path)
        {
            string ext = Path.GetExtension(path);
            return ext.Length > 0 ? path.Substring(0, path.Length - ext.Length) : path;
        }
    }
}
