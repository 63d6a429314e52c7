/*
 * Each frame, looks up the running game module and, when it is a BaseTrialGame whose adaptation
 * implements IDimensionAdaptation, writes one line per included dimension, its name and rounded
 * percentage known, into a Text.
 */
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.debug
{
    /// <summary>
    /// Debug overlay (the "GUI/AdaptationStates" prefab) that shows, each frame, how much of
    /// each content dimension the running trial game's adaptation counts as known.
    /// </summary>
    public class AdaptationStateCheat : MonoBehaviour
    {
        public Text text;
        private readonly StringBuilder buffer = new StringBuilder();

        private void Update()
        {
            // Until a Text is assigned or found among the children, the lookup is retried every
            // frame.
            if (text == null)
            {
                text = GetComponentInChildren<Text>();
            }
            BaseTrialGame trialGame = GameModule.FindModule() as BaseTrialGame;
            IDimensionAdaptation dimensions = trialGame != null ? trialGame.adaptation as IDimensionAdaptation : null;
            // With no Text or no dimension adaptation nothing is written, so the overlay keeps its
            // last content.
            if (text == null || dimensions == null)
            {
                return;
            }
            buffer.Length = 0;
            foreach (KeyValuePair<ContentType, bool> dimension in dimensions.GetIncludedDimensions())
            {
                if (dimension.Value)
                {
                    // The fraction known becomes a whole percent, e.g. 0.456 gives 45.6, rounded
                    // to 46%.
                    buffer.Append(dimensions.GetDimensionName(dimension.Key)).Append(": ")
                        .Append(Mathf.RoundToInt(dimensions.GetPercentageKnown(dimension.Key) * 100)).Append("%\n");
                }
            }
            text.text = buffer.ToString();
        }
    }
}
