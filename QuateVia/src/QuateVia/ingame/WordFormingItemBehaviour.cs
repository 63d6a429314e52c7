using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.ingame
{
  public class WordFormingItemBehaviour : BaseItemBehaviour
  {
    internal override void ItemClicked(BaseEvent e)
    {
      var trialItem = e.sender.GetComponent<global::BaseTrialObject>();
      // wasMouse is always false here, even when a mouse click caused the event.
      itemEvents.InvokeItemSelectedEvent(trialItem, wasMouse: false);
    }

    /// <summary>
    /// Hooked to event created by the module
    /// </summary>
    /// <param name="slotString"></param>
    /// <param name="correct"></param>
    internal void WordFormed(string slotString, bool correct)
    {      
      // Passes on the word built in the slots and whether it was correct to whatever listens on
      // the item events.
      itemEvents.InvokeTrialSelectedEvent(slotString, correct);
    }
  }
}
