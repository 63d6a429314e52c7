using QuateVia;
using QuateVia.avatar;
using QuateVia.playerselector;
using QuateVia.ui;
using UnityEngine;

/// <summary>
/// Base of the controller of one module (one scene): the player selector, the level selectors,
/// the mini-games. The scene holds one; FindModule finds it.
/// </summary>
public abstract class GameModule : MonoBehaviour, IAvatarScaler
{
    /// <summary>
    /// A module that needs a selected player; opened without one (straight from its scene), the
    /// initializer selects the test player. Modules that work without a player clear it.
    /// </summary>
    public bool mustHaveCurrentPlayer = true;

    protected bool testRobotActive;

    /// <summary>
    /// Whether the idle handler may pause the game in this module.
    /// </summary>
    public virtual bool CanAutoPause
    {
        get { return true; }
    }

    /// <summary>
    /// The module of the current scene, or null when the scene has none.
    /// </summary>
    public static GameModule FindModule()
    {
        return FindObjectOfType<GameModule>();
    }

    /// <summary>
    /// The current scene's module when it is a T, else null.
    /// </summary>
    public static T FindModule<T>() where T : GameModule
    {
        return FindObjectOfType<T>();
    }

    /// <summary>
    /// Leaves the module. By default the buttons are disabled and the player selector starts;
    /// modules with another way out override this. Returns true when the exit was handled.
    /// </summary>
    public virtual bool ExitModule()
    {
        DisableGUIButtons();
        PlayerSelector.StartPlayerSelector();
        return true;
    }

    /// <summary>
    /// The module's cheat (Ctrl+T and the console); a module without one only says so.
    /// </summary>
    public virtual void ProcessModuleCheat()
    {
        Debug.Log("No module cheat in " + GetType().Name);
    }

    /// <summary>
    /// Told when the test robot is switched on or off.
    /// </summary>
    internal virtual void SetTestRobotActive(bool testRobotActive)
    {
        this.testRobotActive = testRobotActive;
    }

    /// <summary>
    /// Asked before a timed avatar scaling is applied in this module; the module may change the
    /// multiplier, or return false to leave the avatar unscaled here.
    /// </summary>
    public virtual bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
    {
        return true;
    }

    /// <summary>
    /// Told when a timed avatar scaling has run out. Modules that show the avatar override it.
    /// </summary>
    public virtual void OnAvatarScaleFinished()
    {
        Debug.Log("Avatar scaling finished in " + GetType().Name);
    }

    /// <summary>
    /// Rebuilds the levels offered next (after a settings change); only modules that offer
    /// levels override it.
    /// </summary>
    internal virtual void RecreateNextPlayLevels(bool forceRecreate = false)
    {
        Debug.Log(GetType().Name + " offers no levels to recreate");
    }

    /// <summary>
    /// Disables the game's GUI buttons so nothing more is clicked while the module is left.
    /// </summary>
    public static void DisableGUIButtons()
    {
        GUIHandler.SetGUIButtonsDisabled(true);
    }
}
