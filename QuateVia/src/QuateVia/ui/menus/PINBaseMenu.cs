using System;
using System.Collections.Generic;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Keypad dialog for a player's pass code: either to verify it (selecting a protected player)
    /// or to choose a new one (the player's settings). The keys are laid out in an order drawn
    /// from the seed given to Init, so the same player always sees the same pad. The code typed
    /// reaches codeAppliedListener when the dialog closes: the code when applied, null when
    /// canceled. The subclasses give the keys and the code length (one per PINType; see
    /// GetMenuPrefabForPINType).
    /// </summary>
    public abstract class PINBaseMenu : BaseMenu
    {
        public enum DialogPurpose
        {
            VerifyPassCode,
            SetPassCode
        }

        public const string PIN_MENU = "PINMenu";
        public const string HOUSE_PASS_CODE_MENU = "HousePassCodeMenu";

        public TMP_Text titleText;
        public TMP_Text codeText;
        public RectTransform keysHolder;
        public Button keyModel;
        public Button applyButton;
        public Button removeButton;
        public Button cancelButton;

        [HideInInspector]
        public DialogPurpose dialogPurpose;

        /// <summary>
        /// The player's present code: the one to verify, or (when setting) the one replaced; with
        /// one set, an empty code may be applied to remove it.
        /// </summary>
        public string PassCodeToVerify { get; set; }

        /// <summary>
        /// Gets the applied code (an empty one removes the code), or null when canceled.
        /// </summary>
        public Action<string> codeAppliedListener;

        private readonly List<Button> keys = new List<Button>();
        private string code = string.Empty;
        private bool applied;

        /// <summary>
        /// The symbols of the keys, one per key.
        /// </summary>
        protected abstract string KeySymbols { get; }

        /// <summary>
        /// Length of a new code.
        /// </summary>
        protected abstract int CodeLength { get; }

        /// <summary>
        /// The keys in their order on the pad.
        /// </summary>
        public IList<Button> Keys
        {
            get { return keys; }
        }

        /// <summary>
        /// A code of digits only is a PIN; any other a house pass code.
        /// </summary>
        public static PINType GetPINTypeForPassCode(string passCode)
        {
            if (string.IsNullOrEmpty(passCode))
            {
                return PINType.None;
            }
            foreach (char c in passCode)
            {
                if (c < '0' || c > '9')
                {
                    return PINType.HousePassCode;
                }
            }
            return PINType.Default;
        }

        /// <summary>
        /// The menu that asks a code of that type.
        /// </summary>
        public static string GetMenuPrefabForPINType(PINType pinType)
        {
            return pinType == PINType.HousePassCode ? HOUSE_PASS_CODE_MENU : PIN_MENU;
        }

        /// <summary>
        /// Sets the title, clears the code and lays out the keys in the order the seed gives.
        /// </summary>
        public void Init(long seed, string title)
        {
            titleText.text = title;
            code = string.Empty;
            applied = false;

            foreach (Button key in keys)
            {
                Destroy(key.gameObject);
            }
            keys.Clear();

            List<char> symbols = new List<char>(KeySymbols);
            symbols.Shuffle(new System.Random((int)(seed ^ (seed >> 32))));
            foreach (char symbol in symbols)
            {
                Button key = Instantiate(keyModel, keysHolder);
                key.name = "Key " + symbol;
                key.GetComponentInChildren<TMP_Text>().text = symbol.ToString();
                char pressed = symbol;
                key.onClick.AddListener(() => AddSymbol(pressed));
                keys.Add(key);
            }
            UpdateCode();
        }

        internal override void OnShowMenu()
        {
            applied = false;
            UpdateCode();
        }

        /// <summary>
        /// A key was pressed. When verifying, the code is applied as soon as it is as long as the
        /// code to verify.
        /// </summary>
        public void AddSymbol(char symbol)
        {
            if (KeySymbols.IndexOf(symbol) < 0 || code.Length >= MaxLength)
            {
                return;
            }
            code += symbol;
            UpdateCode();
            if (dialogPurpose == DialogPurpose.VerifyPassCode && !string.IsNullOrEmpty(PassCodeToVerify) && code.Length >= PassCodeToVerify.Length)
            {
                Apply();
            }
        }

        public void RemoveLast()
        {
            if (code.Length > 0)
            {
                code = code.Substring(0, code.Length - 1);
                UpdateCode();
            }
        }

        /// <summary>
        /// Applies the code when it can be applied (see CanApply) and closes the dialog; once only.
        /// </summary>
        public void Apply()
        {
            if (applied || !CanApply())
            {
                return;
            }
            applied = true;
            CloseMenu();
            // The code is told once the menus are left, so the screen under the pad is back
            // (a selected player's screen hides its own panels).
            if (codeAppliedListener != null)
            {
                codeAppliedListener(code);
            }
        }

        public void Cancel()
        {
            applied = false;
            CloseMenu();
        }

        /// <summary>
        /// Closed without applying (canceled, or every menu closed): the listener gets null.
        /// </summary>
        internal override void CallListeners()
        {
            if (!applied && codeAppliedListener != null)
            {
                codeAppliedListener(null);
            }
        }

        /// <summary>
        /// Verifying takes any code typed; a new code must be of full length, or empty to remove
        /// the present one.
        /// </summary>
        private bool CanApply()
        {
            if (dialogPurpose == DialogPurpose.VerifyPassCode)
            {
                return code.Length > 0;
            }
            return code.Length == CodeLength || (code.Length == 0 && !string.IsNullOrEmpty(PassCodeToVerify));
        }

        private int MaxLength
        {
            get
            {
                if (dialogPurpose == DialogPurpose.VerifyPassCode && !string.IsNullOrEmpty(PassCodeToVerify))
                {
                    return PassCodeToVerify.Length;
                }
                return CodeLength;
            }
        }

        private void UpdateCode()
        {
            codeText.text = new string('*', code.Length);
            applyButton.interactable = CanApply();
            removeButton.interactable = code.Length > 0;
        }
    }
}
