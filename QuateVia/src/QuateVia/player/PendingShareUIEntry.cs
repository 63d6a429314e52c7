/*
 * Holds the text fields, code field and details button of one share row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player
{
    public class PendingShareUIEntry : MonoBehaviour
    {
        public TMP_Text shareName;
        public TMP_Text shareInfo;
        public TMP_InputField shareCode;
        [Space]
        public Button detailsButton;
    }
}
