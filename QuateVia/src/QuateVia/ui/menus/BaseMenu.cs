using UnityEngine;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Base of the menus and dialogs that MenuManager opens, stacks and closes. The manager shows
    /// and hides the object; a menu overrides the hooks to fill itself and to report its result.
    /// </summary>
    public abstract class BaseMenu : MonoBehaviour
    {
        /// <summary>
        /// Called each time the menu becomes the visible one: when opened (after the opener's
        /// setup callback) and when the menu on top of it closes.
        /// </summary>
        internal virtual void OnShowMenu()
        {
        }

        /// <summary>
        /// Called when another menu covers this one or this one closes.
        /// </summary>
        internal virtual void OnHideMenu()
        {
        }

        /// <summary>
        /// Called when the menu leaves the menu stack for good (closed, or all menus closed).
        /// </summary>
        internal virtual void OnLeavingMenus()
        {
        }

        /// <summary>
        /// Called after the menu has closed, for the menu to tell its listeners the result.
        /// </summary>
        internal virtual void CallListeners()
        {
        }

        /// <summary>
        /// Escape pressed while this is the top menu: by default it goes back to the previous
        /// menu. Returns true when the press was handled.
        /// </summary>
        internal virtual bool HandleESCPress()
        {
            BackToPreviousMenu();
            return true;
        }

        /// <summary>
        /// Closes this menu, wherever it is in the stack.
        /// </summary>
        protected void CloseMenu()
        {
            MenuManager.Instance.CloseMenu(this);
        }

        /// <summary>
        /// Closes the top menu and shows the one under it again (also a menu button's click, such
        /// as the pending shares' done button).
        /// </summary>
        public void BackToPreviousMenu()
        {
            MenuManager.Instance.BackToPreviousMenu();
        }
    }
}
