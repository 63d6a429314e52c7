using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// A row of the level queue editor: the level's number, name and icon, with buttons that
    /// move it up or down the queue or remove it (the editor wires them).
    /// </summary>
    public class LevelQueueUIEntry : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text nameText;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Button up;
        [SerializeField]
        private Button down;
        [SerializeField]
        private Button remove;

        public TMP_Text levelName
        {
            get { return nameText; }
        }

        public Image levelIcon
        {
            get { return icon; }
        }

        public Button upButton
        {
            get { return up; }
        }

        public Button downButton
        {
            get { return down; }
        }

        public Button removeButton
        {
            get { return remove; }
        }
    }
}
