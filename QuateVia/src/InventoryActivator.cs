using QuateVia;
using QuateVia.avatar;
using UnityEngine;

/// <summary>
/// Opens and closes the inventory over the level selector, telling listeners, and finds the
/// avatar of the module's scene for the inventory to dress.
/// </summary>
public class InventoryActivator : MonoBehaviour
{
    public GameObject inventoryRoot;
    public InventoryHandler inventory;

    public event DefaultDelegate InventoryOpenedListeners;
    public event DefaultDelegate InventoryClosedListeners;

    /// <summary>
    /// The avatar of the module's scene, once found.
    /// </summary>
    public BaseAvatar ModuleAvatar { get; private set; }

    public bool IsOpen
    {
        get { return inventoryRoot != null ? inventoryRoot.activeSelf : isOpen; }
    }

    private bool isOpen;

    /// <summary>
    /// Finds the player's avatar in the active scene; false when there is none.
    /// </summary>
    public bool FindModuleAvatar()
    {
        GameObject avatarObject = PlayerAvatar.FindActivePlayerAvatar();
        ModuleAvatar = avatarObject != null ? avatarObject.GetComponent<BaseAvatar>() : null;
        if (ModuleAvatar == null)
        {
            ModuleAvatar = FindObjectOfType<PlayerAvatar>();
        }
        if (inventory != null && inventory.avatar == null)
        {
            inventory.avatar = ModuleAvatar;
        }
        return ModuleAvatar != null;
    }

    public void OpenInventory(BaseInventory.InventoryTab tab)
    {
        if (inventoryRoot != null) { inventoryRoot.SetActive(true); }
        isOpen = true;
        if (inventory != null) { inventory.CurrentTab = tab; }
        if (InventoryOpenedListeners != null) { InventoryOpenedListeners(); }
    }

    public void CloseInventory()
    {
        if (!IsOpen) { return; }
        if (inventoryRoot != null) { inventoryRoot.SetActive(false); }
        isOpen = false;
        if (InventoryClosedListeners != null) { InventoryClosedListeners(); }
    }
}
