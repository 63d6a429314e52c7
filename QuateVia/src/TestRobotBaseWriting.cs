using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;

public class TestRobotBaseWriting : TestRobot
{
  private Trial currentTrial;
  private List<TrialItem> currentTrialCorrectItemOrder = new List<TrialItem>();

  // Trial item objects on the UI
  private List<WordFormingItem> currentTrialObjects = new List<WordFormingItem>();

  public BaseWritingGame WritingGameModule { get { return _module as BaseWritingGame; } }

  private void CacheTrialItems()
  {
    // Rebuilds the cache when the trial changes or the cache is empty; otherwise the same objects
    // and order are reused every tick.
    if (WritingGameModule.activeTrial != currentTrial || currentTrialObjects.Count == 0)
    {
      currentTrial = WritingGameModule.activeTrial;
      currentTrialCorrectItemOrder.Clear();
      currentTrialObjects.Clear();
      if (currentTrial != null)
      {
        var currentTrialItems = new List<TrialItem>();
        for (int i = 0; i < WritingGameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
          var item = WritingGameModule.trialItemFactory.activeTrialObjects[i];
          // Distractors are kept as clickable objects but left out of the correct order, since
          // they belong to no slot.
          if (item.Item.itemType != ItemType.DISTRACTOR)
          {
            currentTrialItems.Add(item.Item);
          }
          currentTrialObjects.Add((WordFormingItem)item);
        }
        // May be null when the target cannot be built from the pieces; indexing it further down
        // would then throw.
        currentTrialCorrectItemOrder = WordFormifyTool.SortCorrectItemOrder(currentTrial.firstTarget.RichText, currentTrialItems);
      }      
    }
  }

  protected override IEnumerator TryToFindTargetAnswer()
  {
    while (true)
    {
      // This helps in cases where the script is reinitiated and module has not been initiated yet
      if (trialBehaviour != null)
      {
        bool clicked = false;

        // Remotely click a random clickable
        clicked = ClickRandomClickable();

        if (!clicked)
        {
          CacheTrialItems();

          if (currentTrial != null)
          {            
            // Copy the current trial objects
            var tempObjects = new List<WordFormingItem>(currentTrialObjects);

            // If an object is already in an answer slot, disregard it
            for (int i = 0; i < WritingGameModule.answer.Count; i++)
            {
              if (WritingGameModule.answer[i] != null)
              {
                for (int j = 0; j < tempObjects.Count; j++)
                {
                  // RemoveAt without stepping j back skips the element that shifts into j; this
                  // only matters if one object appears twice.
                  if (WritingGameModule.answer[i] == tempObjects[j])
                  { 
                    tempObjects.RemoveAt(j); 
                  }
                }
              }
            }
            
            for (int i = 0; i < WritingGameModule.answerSlots.Count; i++)
            {
              // Only the first free slot is filled per pass, so slots fill left to right even
              // though the loop visits every index.
              int emptySlot = WritingGameModule.GetFreeAnswerSlot();
              if (emptySlot == i)
              {
                var newObj = (WordFormingItem)null;

                // Random chance for a correct item
                bool performCorrect = Random.Range(0f, 1f) < performanceChance;

                if (performCorrect)
                {
                  // Find the WFI object from the index
                  for (int j = 0; j < tempObjects.Count; j++)
                  {
                    // Matches by text, not by object, so any block with the same letters counts as
                    // correct for this slot.
                    if (tempObjects[j].Item.RichText == currentTrialCorrectItemOrder[i].RichText)
                    {
                      newObj = tempObjects[j];
                      tempObjects.RemoveAt(j);
                      break;
                    }
                  }
                  // Did not find a correct object at this index. Mark it as incorrect attempt
                  if (newObj == null)
                  {
                    // Falls back to a wrong pick when no correct block is left, so every free slot
                    // still gets a block if one remains.
                    performCorrect = false;
                  }
                }

                if (!performCorrect)
                {
                  var incorrectObjects = new List<WordFormingItem>();
                  for (int j = 0; j < tempObjects.Count; j++)
                  {
                    if (tempObjects[j].Item.RichText != currentTrialCorrectItemOrder[i].RichText)
                    {
                      incorrectObjects.Add(tempObjects[j]);
                    }
                  }
                  // Pick a random incorrect item if one was found
                  if (incorrectObjects.Count > 0)
                  {
                    // The upper bound is treated as exclusive so that it stays a valid index into
                    // the list.
                    newObj = incorrectObjects[RandRange.RandInt(0, incorrectObjects.Count)];
                    tempObjects.Remove(newObj);
                  }
                }

                // Try to move the object to the slot
                if (WritingGameModule.AllowInteraction && newObj != null && newObj.gameObject.IsClickable())
                {
                  WritingGameModule.MoveToAnswerSlot(newObj, i, working: true);
                }
              }
            }
          }
        }
      }
      // A random pause of 0 to 0.5 seconds between passes keeps clicks from all landing in the
      // same frame.
      yield return new WaitForSeconds(Random.Range(0f, 0.5f));
    }
  }
}
