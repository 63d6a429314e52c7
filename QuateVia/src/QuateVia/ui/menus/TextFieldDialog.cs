using TMPro;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Asks for one line of text. The result reaches resultListener when the dialog closes:
    /// canceled is true unless Accept closed it.
    /// </summary>
    public class TextFieldDialog : BaseDialogUI
    {
        public delegate void TextFieldDialogResult(bool canceled, string text);

        public TMP_InputField inputField;
        public TMP_Text placeholder;

        public TextFieldDialogResult resultListener;

        private string text = string.Empty;
        private bool canceled = true;
        private bool isPassword;

        /// <summary>
        /// The entered text (the input field's, when the dialog has one).
        /// </summary>
        public string Text
        {
            get { return inputField != null ? inputField.text : text; }
            set
            {
                text = value ?? string.Empty;
                if (inputField != null)
                {
                    inputField.text = text;
                }
            }
        }

        /// <summary>
        /// Hides the typed characters.
        /// </summary>
        public bool IsPassword
        {
            get { return isPassword; }
            set
            {
                isPassword = value;
                if (inputField != null)
                {
                    inputField.contentType = value ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
                }
            }
        }

        public void Accept()
        {
            canceled = false;
            CloseMenu();
        }

        public void Cancel()
        {
            canceled = true;
            CloseMenu();
        }

        internal override void OnShowMenu()
        {
            canceled = true;
        }

        internal override void CallListeners()
        {
            if (resultListener != null)
            {
                resultListener(canceled, canceled ? null : Text);
            }
        }
    }
}
