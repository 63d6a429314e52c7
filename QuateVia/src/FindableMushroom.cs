/*
 * One-time click handler for a hidden mushroom. It shows the next line of a hide-and-seek quest
 * text and advances a per-player counter. When the text display calls back, it plays a death
 * animation and collects the child collectible node.
 */
using UnityEngine;
using QuateVia;

public class FindableMushroom : MonoBehaviour
{
    /// <summary>
    /// Set on the first click so that any later click returns at once.
    /// </summary>
    bool clicked;

    public void Clicked()
    {
        if (clicked) { return; }

        clicked = true;

        bool readingMap = false;

        // If this lookup throws, readingMap stays false and the easier text set is used.
        try
        {
            readingMap = QuateVia.game.GameSettings.levelSelection.levelChooser.CanRead(QuateVia.adaptation.ContentType.Sentences);
        }
        catch (System.Exception)
        {
            Debug.Log("Mushroom needs to know if player can read or not to give proper sentences.");
        }

        // Progress is keyed by the reading flag, so readers and non-readers each cycle through
        // their own lines.
        int progress = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetFromDictionary(QuateVia.player.ProgressID.HideAndSeekMushroomTalk, readingMap, 0);
        string questTexts = Language.Get(readingMap ? "map_hideandseekHarder" : "map_hideandseek", "Quests");
        string[] parts = questTexts.Split('\n');
        int partIndex = progress % parts.Length;
        QuateVia.adventuremap.serialization.QuestState.DisplayQuestText(parts[partIndex], null, gameObject, () => { StartCoroutine(Collect()); });
        // The counter is saved right away, before the text callback runs.
        progress++;
        QuateVia.player.PlayerHandler.CurrentPlayer.progress.PutToDictionary(QuateVia.player.ProgressID.HideAndSeekMushroomTalk, readingMap, progress);
    }

    System.Collections.IEnumerator Collect()
    {
        // These waits let the death animation play before Collect destroys the collectible object.
        yield return new WaitForSeconds(0.35f);
        GetComponentInChildren<MushroomMon_Ani_Test>().DeathAni();
        yield return new WaitForSeconds(1.15f);
        GetComponentInChildren<QuateVia.adventuremap.MapCollectibleNode>().Collect();
    }
}
