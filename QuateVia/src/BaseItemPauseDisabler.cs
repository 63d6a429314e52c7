using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides the trial items while the game is paused, so a paused trial cannot be read ahead, and
/// shows them again on resume. ItemFactory calls it from its pause handler.
/// </summary>
public abstract class BaseItemPauseDisabler : MonoBehaviour
{
    public abstract void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> activeItemObjects, bool visible);
}
