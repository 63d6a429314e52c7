/*
 * Keeps a marker in step with the field's text and gives callers isValid on demand. OnEnable
 * subscribes to the field's changes and refreshes the marker at once; OnDisable unsubscribes. Both
 * paths end in Validate, which runs each attached check on its own.
 */
using System;
using TMPro;
using UnityEngine;

namespace QuateVia.ui
{
    /// <summary>
    /// Checks the text of the TMP_InputField on this object with textValidator (every attached
    /// check must pass). invalidMarker is shown while non-empty text fails.
    /// </summary>
    [RequireComponent(typeof(TMP_InputField))]
    public class TMPInputFieldValidator : MonoBehaviour
    {
        public Func<string, bool> textValidator;

        public GameObject invalidMarker;

        private TMP_InputField inputField;

        /// <summary>
        /// Whether the field's current text passes every check.
        /// </summary>
        public bool isValid
        {
            get { return Validate(Field != null ? Field.text : string.Empty); }
        }

        private TMP_InputField Field
        {
            get
            {
                // Looked up lazily, so isValid works even before OnEnable has run.
                if (inputField == null)
                {
                    inputField = GetComponent<TMP_InputField>();
                }
                return inputField;
            }
        }

        private void OnEnable()
        {
            if (Field != null)
            {
                Field.onValueChanged.AddListener(OnTextChanged);
                // Refreshes the marker for text already present, since no change event fires for
                // it.
                OnTextChanged(Field.text);
            }
        }

        private void OnDisable()
        {
            if (Field != null)
            {
                Field.onValueChanged.RemoveListener(OnTextChanged);
            }
        }

        private void OnTextChanged(string text)
        {
            if (invalidMarker != null)
            {
                // Empty text never shows the marker, though isValid may still be false for it.
                invalidMarker.SetActive(!string.IsNullOrEmpty(text) && !Validate(text));
            }
        }

        private bool Validate(string text)
        {
            if (textValidator == null)
            {
                return true;
            }
            // Invoking textValidator directly would return only the last check's result, so each
            // check is called separately and the first failure decides.
            foreach (Func<string, bool> check in textValidator.GetInvocationList())
            {
                if (!check(text ?? string.Empty))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
