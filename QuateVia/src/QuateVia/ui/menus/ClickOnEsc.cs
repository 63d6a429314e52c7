using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Escape clicks this button while the component is enabled and the button is interactable.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ClickOnEsc : MonoBehaviour
    {
        private void OnEnable()
        {
            GInput.OnEscapePressedEvent += OnEscPressed;
        }

        private void OnDisable()
        {
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        private bool OnEscPressed()
        {
            Button button = GetComponent<Button>();
            if (button == null || !button.IsInteractable() || !button.gameObject.activeInHierarchy)
            {
                return false;
            }
            button.onClick.Invoke();
            return true;
        }
    }
}
