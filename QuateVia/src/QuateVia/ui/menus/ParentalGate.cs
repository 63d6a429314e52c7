using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// A question for an adult (a multiplication) in front of something a child should not do
    /// alone. The listener gets true when the right answer was given, false when the answer was
    /// wrong or the gate was canceled.
    /// </summary>
    public class ParentalGate : BaseMenu
    {
        public const string MENU_NAME = "ParentalGate";

        public TMP_Text question;
        public TMP_InputField answerField;
        public Button acceptButton;
        public Button cancelButton;

        private int firstFactor;
        private int secondFactor;
        private bool passed;
        private BoolDelegate resultListener;

        /// <summary>
        /// Opens the gate; resultListener gets the result when it closes.
        /// </summary>
        public static void ShowParentalGate(BoolDelegate resultListener)
        {
            MenuManager.Instance.SwitchMenu(MENU_NAME, delegate (GameObject menu)
            {
                menu.GetComponent<ParentalGate>().resultListener = resultListener;
            });
        }

        private void Awake()
        {
            answerField.contentType = TMP_InputField.ContentType.IntegerNumber;
        }

        /// <summary>
        /// A new question each time the gate is shown.
        /// </summary>
        internal override void OnShowMenu()
        {
            passed = false;
            firstFactor = Random.Range(3, 10);
            secondFactor = Random.Range(3, 10);
            question.text = firstFactor + " × " + secondFactor + " = ?";
            answerField.text = string.Empty;
        }

        /// <summary>
        /// Closes the gate; it is passed when the answer typed is the product.
        /// </summary>
        public void Accept()
        {
            int answer;
            passed = int.TryParse(answerField.text.Trim(), out answer) && answer == firstFactor * secondFactor;
            CloseMenu();
        }

        public void Cancel()
        {
            passed = false;
            CloseMenu();
        }

        internal override void CallListeners()
        {
            if (resultListener != null)
            {
                resultListener(passed);
            }
        }
    }
}
