using GraphoTools;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QuateVia.ingame
{
  public class WordFormifyTool
  {
    private static StringBuilder buf;

    /// <summary>
    /// Pick one item as trial word and break it down to single characters. Notice the correct order is removed.
    /// </summary>
    public static adaptation.Trial WordFormifyTrial(adaptation.Trial trial, System.Random random = null)
    {
      if (buf == null) { 
        buf = new StringBuilder();
      }

      adaptation.TrialItem targetItem = null;
      // Find an existing MODEL item or a TARGET item or the longest string as the target
      foreach (var item in trial.Items)
      {
        // Priority for the word to spell: a MODEL item first, then an item marked as target, then
        // the longest text.
        if (item.itemType == adaptation.ItemType.MODEL)
        {
          targetItem = item;
          break;
        }
      }
      if (targetItem == null)
      {
        foreach (var item in trial.Items)
        {
          if (item.isTarget)
          {
            targetItem = item;
            break;
          }
        }
      }
      if (targetItem == null)
      {
        // Find the longest string
        adaptation.TrialItem longestItem = null;
        foreach (var item in trial.Items)
        {
          // Strict less-than keeps the first of equally long items. An empty Items list leaves
          // this null, and the next line then throws.
          if (longestItem == null || longestItem.PlainText.Length < item.PlainText.Length)
          {
            longestItem = item;
          }
        }
        targetItem = longestItem;
      }
      // There must be a valid target string
      targetItem.itemType = adaptation.ItemType.MODEL;

      // Collect the standard items
      // Set up the string pieces and check if a hideout word
      var jumbledItemList = ListPool<string>.Get();
      var foundHideoutWord = false;
      for (int i = 0; i < trial.Items.Count; i++)
      {
        var item = trial.Items[i];
        if (item.itemType == adaptation.ItemType.PREVIEW)
        {
          // There is a hideout word here
          foundHideoutWord = true;
          // A PREVIEW item means the trial is a hideout word, so it is returned unchanged and
          // unshuffled; the pooled list must still be released.
          ListPool<string>.Release(jumbledItemList);
          return trial;
        }
        if (item.itemType == adaptation.ItemType.SELECTION)
        {
          // This is a component of the jumbled up string
          jumbledItemList.Add(item.PlainText);
        }
      }

      // Sometimes the standard items may not contain exactly the whole target
      if (!foundHideoutWord && jumbledItemList.Count > 0 &&
          jumbledItemList.Count < 9) // Accept 8 items max, because more than that would cause heavy permuting operations
      {
        // Check if the target word can be built out of the trial items
        var targetString = targetItem.PlainText;
        // Permute the items
        var generator = new QuateVia.Tools.PermutationGenerator();
        // The number of permutations grows factorially, which is why only fewer than 9 pieces are
        // allowed: 8 pieces already give 40320 orders.
        var permutations = generator.Generate(jumbledItemList);
        var sb = buf;

        bool targetBuilt = false;
        foreach (var actualString in permutations)
        {        
          sb.Length = 0;
          foreach (var entry in actualString)
          {
            sb.Append(entry);
          }
          
          // A prefix match is enough, so pieces may build the target with extra text after it and
          // still count as fitting.
          if (StringExtensions.StartsWith(sb, targetString))
          {
            targetBuilt = true;
            break;
          }
        }

        // If target cannot be built remove the standard (distractor) item
        if (!targetBuilt)
        {
          // Emptying the list sends the trial into the rebuild below, which splits the target into
          // its own pieces.
          jumbledItemList.Clear();
          for (int i = 0; i < trial.Items.Count; i++)
          {
            var item = trial.Items[i];
            if (item.itemType == adaptation.ItemType.SELECTION)
            {
              // This is a component of the jumbled up string
              trial.Items.RemoveAt(i);
              // Stepping back after RemoveAt keeps the next item, which moves into the same index,
              // from being skipped.
              i--;
            }
          }
        }
      }

      // When no items are left, create them from the target word
      if (jumbledItemList.Count == 0)
      {
        // Maybe it's a hyphenated word
        var isHyphenated = targetItem.PlainText.Contains("-");

        if (isHyphenated)
        {
          // Break the hyphens
          var sections = targetItem.PlainText.Split(new char[] { '-' });
          foreach (var entry in sections)
          {
            var trialItem = new adaptation.TrialItem(entry, entry, null);
            trial.AddItem(trialItem);
          }
        }
        else
        {
          // Add all the characters as given in original word
          foreach (var c in targetItem.PlainText)
          {
            // This branch only sees words without hyphens, so the PREVIEW case for '-' is not
            // reached from here.
            adaptation.TrialItem item = null;
            if (c.Equals('-'))
            {
              // Set hyphens as hideout items
              item = new adaptation.TrialItem("" + c, "" + c, null);
              item.itemType = adaptation.ItemType.PREVIEW;
            }
            else
            {
              item = new adaptation.TrialItem("" + c, "" + c, null);
            }

            trial.AddItem(item);
          }
        }
      }
      ListPool<string>.Release(jumbledItemList);
      // The shared builder is static and reused across calls, so it is cleared before the next
      // trial.
      buf.Length = 0;
      // The shuffle hides the correct order; a seeded Random makes the shuffle repeatable.
      trial.Items.Shuffle(random);
      return trial;
    }

    /// <summary>
    /// For debugging purposes
    /// </summary>
    public static void ClearPools()
    {
      ListPool<string>.GetObjPool().ClearPool();
      ListPool<List<string>>.GetObjPool().ClearPool();
    }

    /// <summary>
    /// Find the correct order corresponding to the trial string. The list item may be shorter than the word - in that case recursively find the next combination.
    /// </summary>
    /// <param name="targetWord"></param>
    /// <param name="itemList"></param>
    /// <param name="startIndex"></param>
    /// <returns></returns>
    public static List<adaptation.TrialItem> SortCorrectItemOrder(string targetWord, List<adaptation.TrialItem> itemList, int startIndex = 0)
    {
      // Make sure that items has no distractor items
      var word = targetWord;
      List<adaptation.TrialItem> candidates = null;
      var items = new List<adaptation.TrialItem>(itemList);
      var correctOrder = new List<adaptation.TrialItem>();

      // Remove all items that contribute nothing
      for (int i = 0; i < items.Count; i++)
      {
        var item = items[i];
        if (item.itemType == adaptation.ItemType.DISTRACTOR ||
            item.itemType == adaptation.ItemType.INSTRUCTION)
        {
          // The post-decrement re-checks the same index after the list shifts down.
          items.RemoveAt(i--);
        }
      }

      while (items.Count > 0)
      {
        // startIndex is the character position in the target word, used to match pieces that have
        // a fixed index.
        candidates = FindCandidates(word, items, startIndex);
        if (candidates.Count == 0)
        {
          Debug.Log("no candidates for " + word);
          // This item cannot be built, try another combination
          return null;
        }
        else
        {
          if (candidates.Count == 1)
          {
            // Only one result found, we're happy
            var candidate = candidates[0];
            var candidateWord = candidate.PlainText;
            items.Remove(candidate);
            correctOrder.Add(candidate);

            // Remove the first element from the word
            word = word.Substring(candidateWord.Length);
            startIndex += candidateWord.Length;
          }
          else
          {
            // Multiple results, pick the first one with which the rest of the word can be built
            var found = false;

            foreach (var candidate in candidates)
            {
              var candidateWord = candidate.PlainText;

              var itemsWithoutCandidate = new List<adaptation.TrialItem>(items);
              itemsWithoutCandidate.Remove(candidate);

              // Backtracking: a candidate is accepted only if the rest of the word can be built
              // from the remaining pieces.
              if (SortCorrectItemOrder(word.Substring(candidateWord.Length), itemsWithoutCandidate, startIndex) != null)
              {
                items.Remove(candidate);
                correctOrder.Add(candidate);

                // Remove the first element from the word
                word = word.Substring(candidateWord.Length);
                startIndex += candidateWord.Length;
                found = true;

                break;
              }
            }

            if (!found) {
              return null;
            }
          }
        }
        // Leftover pieces that use up the word throw in Substring or FindCandidates once the word
        // is empty.
        candidates.Clear();
      }
      return correctOrder;
    }

    /// <summary>
    /// Find candidates for the next item in the distributed string.
    /// </summary>
    /// <param name="word">The target string</param>
    /// <param name="items">The remaining items to try</param>
    /// <param name="index">The index in the target word where things are currently</param>
    /// <returns></returns>
    static List<adaptation.TrialItem> FindCandidates(string word, List<adaptation.TrialItem> items, int index)
    {
      var selecteds = new List<adaptation.TrialItem>();
      for (int i = 0; i < items.Count; i++)
      {
        var item = items[i];
        // A piece pinned to this index wins outright and its text is not checked against the word.
        if (item.indexInWordFormingTarget == index)
        {
          // Found the only item that should be at this index
          selecteds.Add(item);
          return selecteds;
        }
      }

      // These items are strings that match the word regardless of index
      var selectedStrings = ListPool<string>.Get();
      for (int i = 0; i < items.Count; i++)
      {
        var item = items[i];
        var itemString = item.PlainText;
        // Pieces with the same text are interchangeable, so only the first is offered and the
        // backtracking tries fewer branches.
        if (word.StartsWith(itemString) && !selectedStrings.Contains(itemString))
        {
          selecteds.Add(item);
          selectedStrings.Add(itemString);
        }
      }
      ListPool<string>.Release(selectedStrings);
      return selecteds;
    }
  }
}
