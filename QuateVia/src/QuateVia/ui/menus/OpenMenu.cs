using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Opens the named menu when its button is clicked, while this component is enabled.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class OpenMenu : MonoBehaviour
    {
        public string menuName;

        private void Awake()
        {
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(Open);
            }
        }

        public void Open()
        {
            if (enabled && !string.IsNullOrEmpty(menuName))
            {
                MenuManager.Instance.SwitchMenu(menuName);
            }
        }
    }
}
