using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.GraphoTools.Localization
{
    /// <summary>
    /// Puts the translated text of key (from sheet, or the default sheet) into the TMP_Text or
    /// Text component beside it when it starts, and again whenever it is enabled later. A
    /// script that writes its own text disables this component first.
    /// </summary>
    public class ComponentTranslator : MonoBehaviour
    {
        public string key;
        public string sheet;

        private bool started;

        void Start()
        {
            started = true;
            Translate();
        }

        void OnEnable()
        {
            if (started)
            {
                Translate();
            }
        }

        public void Translate()
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            string text = Language.Get(key, sheet);
            var tmpText = GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = text;
                return;
            }
            var uiText = GetComponent<Text>();
            if (uiText != null)
            {
                uiText.text = text;
            }
        }
    }
}
