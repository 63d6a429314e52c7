using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.GraphoTools.Localization
{
    /// <summary>
    /// Puts the translated text of key (from sheet, or the default sheet) into the TMP_Text or
    /// Text component beside it whenever it is enabled, so the text is in place before the
    /// scripts' Start reads it. A script that writes its own text disables this component first.
    /// </summary>
    public class ComponentTranslator : MonoBehaviour
    {
        public string key;
        public string sheet;

        void OnEnable()
        {
            Translate();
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
