using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;

/// <summary>
/// Opens, stacks and closes the menus and dialogs (BaseMenu). The top of the stack is the visible
/// menu; opening another hides it, and going back shows it again. A menu is found by its object's
/// name among the open menus and the menus in the scene, else made from the prefab of that name under
/// GUI/Menus/, which holds the menu's class. Made menus are destroyed when they close. Escape goes
/// to the top menu while input is processed.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public const string MENU_RESOURCE_PATH = "GUI/Menus/";

    private static MenuManager _instance;

    private readonly List<BaseMenu> menuStack = new List<BaseMenu>();
    private readonly HashSet<BaseMenu> createdMenus = new HashSet<BaseMenu>();

    /// <summary>
    /// While false, escape does not reach the menus (set while a menu is busy).
    /// </summary>
    public bool ProcessInput = true;

    /// <summary>
    /// Raised with the first menu when the menus are entered (the stack was empty).
    /// </summary>
    public event MenuDelegate OnEnteringMenusListener;

    /// <summary>
    /// Raised with the last closed menu when no menu is left.
    /// </summary>
    public event MenuDelegate OnLeavingMenusListener;

    /// <summary>
    /// Raised with true before the feedback screenshot is taken and false after, so screens
    /// can show what the menus hide.
    /// </summary>
    public event BoolDelegate OnTakeFeedbackScreenshot;

    private const string FEEDBACK_SCREEN = "FeedbackScreen";
    private bool feedbackShotTaken;

    public static MenuManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Game.PersistentObject.AddOrGetComponent<MenuManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The visible menu, or null.
    /// </summary>
    private BaseMenu TopMenu
    {
        get
        {
            menuStack.RemoveAll(menu => menu == null);
            return menuStack.Count > 0 ? menuStack[menuStack.Count - 1] : null;
        }
    }

    public bool InMenus()
    {
        return TopMenu != null;
    }

    /// <summary>
    /// False while input is not processed or while that menu is already open.
    /// </summary>
    public bool CanSwitchToMenu(string menuName)
    {
        return ProcessInput && !menuStack.Exists(menu => menu != null && menu.gameObject.name == menuName);
    }

    /// <summary>
    /// Opens the named menu on top. onMenuCreated gets the menu's object before the menu is
    /// shown, to set it up. The feedback screen opens a frame later, after its screenshot.
    /// </summary>
    public void SwitchMenu(string menuName, MenuDelegate onMenuCreated = null)
    {
        if (menuName == FEEDBACK_SCREEN && !feedbackShotTaken)
        {
            StartCoroutine(FeedbackScreenRoutine(onMenuCreated));
            return;
        }
        feedbackShotTaken = false;
        BaseMenu menu = FindOrCreateMenu(menuName);
        if (menu == null)
        {
            Debug.LogError("Menu '" + menuName + "' not found");
            return;
        }
        Open(menu, onMenuCreated);
    }

    /// <summary>
    /// Closes the top menu; the one under it is shown again.
    /// </summary>
    public void BackToPreviousMenu()
    {
        BaseMenu top = TopMenu;
        if (top != null)
        {
            CloseMenu(top);
        }
    }

    /// <summary>
    /// Closes the menu wherever it is in the stack, then lets it tell its listeners.
    /// </summary>
    public void CloseMenu(BaseMenu menu)
    {
        int index = menuStack.IndexOf(menu);
        if (index < 0)
        {
            return;
        }
        bool wasTop = index == menuStack.Count - 1;
        menuStack.RemoveAt(index);
        Leave(menu, wasTop);

        BaseMenu top = TopMenu;
        if (wasTop && top != null)
        {
            top.gameObject.SetActive(true);
            top.OnShowMenu();
        }

        Finish(menu);
        if (!InMenus() && OnLeavingMenusListener != null)
        {
            OnLeavingMenusListener(menu.gameObject);
        }
    }

    /// <summary>
    /// Closes every menu, top first, without showing the ones under.
    /// </summary>
    public void CloseAllMenus()
    {
        BaseMenu last = null;
        bool top = true;
        while (TopMenu != null)
        {
            last = TopMenu;
            menuStack.RemoveAt(menuStack.Count - 1);
            Leave(last, top);
            top = false;
            Finish(last);
        }
        if (last != null && OnLeavingMenusListener != null)
        {
            OnLeavingMenusListener(last.gameObject);
        }
    }

    public void ShowErrorDialog(string title, string message, DefaultDelegate closeEvent = null)
    {
        Debug.LogWarning("Error dialog: " + title + ": " + message);
        ShowMessage("ErrorDialog", title, message, closeEvent);
    }

    public void ShowMessageDialog(string title, string message, DefaultDelegate closeEvent = null)
    {
        ShowMessage("MessageDialog", title, message, closeEvent);
    }

    /// <summary>
    /// Asks a yes/no question; resultListener gets the answer when the dialog closes.
    /// </summary>
    public void ShowConfirmDialog(string title, string question, BoolDelegate resultListener)
    {
        ConfirmDialog dialog = CreateDialog<ConfirmDialog>("ConfirmDialog");
        SetText(dialog.title, title);
        SetText(dialog.question, question);
        dialog.resultListener = resultListener;
        Open(dialog, null);
    }

    /// <summary>
    /// Asks for a line of text, starting from defaultText; resultListener gets it when the
    /// dialog closes.
    /// </summary>
    public TextFieldDialog ShowTextFieldDialog(string title, string placeholder, TextFieldDialog.TextFieldDialogResult resultListener, string defaultText = "")
    {
        TextFieldDialog dialog = CreateDialog<TextFieldDialog>("TextFieldDialog");
        SetText(dialog.title, title);
        SetText(dialog.placeholder, placeholder);
        dialog.Text = defaultText;
        dialog.resultListener = resultListener;
        Open(dialog, null);
        return dialog;
    }

    /// <summary>
    /// Takes the screenshot that the feedback screen shows (ScreenShotTaker's file), telling the
    /// listeners of OnTakeFeedbackScreenshot around the frame it is taken in, then opens the screen.
    /// </summary>
    private IEnumerator FeedbackScreenRoutine(MenuDelegate onMenuCreated)
    {
        if (OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(true);
        }
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(QuateVia.camera.ScreenShotTaker.ScreenshotPath);
        if (OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(false);
        }
        feedbackShotTaken = true;
        SwitchMenu(FEEDBACK_SCREEN, onMenuCreated);
    }

    private void ShowMessage(string prefabName, string title, string message, DefaultDelegate closeEvent)
    {
        MessageDialogUI dialog = CreateDialog<MessageDialogUI>(prefabName);
        SetText(dialog.title, title);
        SetText(dialog.message, message);
        dialog.closeEvent = closeEvent;
        Open(dialog, null);
    }

    private void Open(BaseMenu menu, MenuDelegate onMenuCreated)
    {
        bool entering = !InMenus();
        menuStack.Remove(menu);

        BaseMenu previous = TopMenu;
        if (previous != null)
        {
            previous.OnHideMenu();
            previous.gameObject.SetActive(false);
        }

        menuStack.Add(menu);
        menu.gameObject.SetActive(true);
        if (onMenuCreated != null)
        {
            onMenuCreated(menu.gameObject);
        }
        menu.OnShowMenu();

        // Taken out and put back, so the menus are the first escape handler.
        GInput.OnEscapePressedEvent -= HandleEscape;
        GInput.OnEscapePressedEvent += HandleEscape;

        if (entering && OnEnteringMenusListener != null)
        {
            OnEnteringMenusListener(menu.gameObject);
        }
    }

    private static void Leave(BaseMenu menu, bool visible)
    {
        if (visible)
        {
            menu.OnHideMenu();
        }
        menu.gameObject.SetActive(false);
        menu.OnLeavingMenus();
    }

    private void Finish(BaseMenu menu)
    {
        try
        {
            menu.CallListeners();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        // A made menu stays in createdMenus until it is gone, so the lookup of the scene's menus
        // does not take it while its destruction is pending (until the end of the frame).
        createdMenus.RemoveWhere(made => made == null);
        if (createdMenus.Contains(menu))
        {
            Destroy(menu.gameObject);
        }
    }

    private bool HandleEscape()
    {
        BaseMenu top = TopMenu;
        if (!ProcessInput || top == null)
        {
            return false;
        }
        return top.HandleESCPress();
    }

    private BaseMenu FindOrCreateMenu(string menuName)
    {
        BaseMenu open = menuStack.Find(menu => menu != null && menu.gameObject.name == menuName);
        if (open != null)
        {
            return open;
        }
        foreach (BaseMenu menu in FindObjectsOfType<BaseMenu>(true))
        {
            if (menu.gameObject.name == menuName && !createdMenus.Contains(menu))
            {
                return menu;
            }
        }

        GameObject go = CreateMenuObject(menuName);
        BaseMenu created = go != null ? go.GetComponent<BaseMenu>() : null;
        if (created == null)
        {
            Destroy(go);
            return null;
        }
        createdMenus.Add(created);
        return created;
    }

    private T CreateDialog<T>(string prefabName) where T : BaseMenu
    {
        T dialog = CreateMenuObject(prefabName).GetComponent<T>();
        createdMenus.Add(dialog);
        return dialog;
    }

    /// <summary>
    /// A new object from the menu prefab of that name (null when there is none), kept across
    /// scene loads until its menu closes.
    /// </summary>
    private static GameObject CreateMenuObject(string menuName)
    {
        GameObject prefab = Resources.Load<GameObject>(MENU_RESOURCE_PATH + menuName);
        if (prefab == null)
        {
            return null;
        }
        GameObject go = Instantiate(prefab);
        go.name = menuName;
        DontDestroyOnLoad(go);
        return go;
    }

    private static void SetText(TMP_Text field, string text)
    {
        if (field != null)
        {
            field.text = text;
        }
    }
}
