/*
 * Hides its GameObject outside debug builds, unless cheatToo is set and cheats are enabled.
 */
using QuateVia;
using UnityEngine;

public class DebugOnly : MonoBehaviour
{
    public bool cheatToo;

    public virtual void OnEnable()
    {
        if (!Game.IsDebugBuild)
        {
            if (!(cheatToo && Ekapeli.CheatsEnabled))
                gameObject.SetActive(false);
        }
    }
}
