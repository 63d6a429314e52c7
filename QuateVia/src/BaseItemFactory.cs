using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

/// <summary>
/// Makes the objects of a trial's items and keeps track of those in use. The mini-game reaches
/// its factory as BaseTrialGame.trialItemFactory; ItemFactory and its subclasses do the work.
/// </summary>
public abstract class BaseItemFactory : MonoBehaviour
{
    /// <summary>The template the item objects are copied from.</summary>
    public abstract BaseTrialObject ItemPrefab { get; }

    /// <summary>The objects of the running trial.</summary>
    public abstract List<BaseTrialObject> activeTrialObjects { get; protected set; }

    /// <summary>Creates (or takes from the pool) the object of one item.</summary>
    public abstract BaseTrialObject CreateItem(TrialItem item);

    /// <summary>Creates the objects of all the trial's items, each sending its clicks to the listener.</summary>
    public abstract IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<MouseClickedEvent> clickListener);

    /// <summary>Returns every object made so far to the pool.</summary>
    public abstract void ResetTrialItems();

    /// <summary>Returns one object to the pool.</summary>
    public abstract void ResetItemObject(BaseTrialObject trialObject);

    /// <summary>Lets the trial's objects take clicks, or stops them.</summary>
    public abstract void SetTrialItemsClickable(bool value);

    /// <summary>Moves the object under the holder of the active items, or back under the pool.</summary>
    public abstract void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays = true);
}
