/*
 * Two contracts for choosing distractor items for a trial target from the content dimension and
 * for receiving each finished trial's result.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;

/// <summary>
/// A List-based variant outside the namespace that also has getMinDistractors and
/// getMaxDistractorsToKnow.
/// </summary>
public interface SpelEttDistractorGenerator {
    List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content);
    void trialFinished(string content, TrialResult trialResult);
    int getMaxDistractorsToKnow();
    int getMaxDistractors();
    int getMinDistractors();
}

namespace QuateVia.adaptation.dimension {
    public interface DistractorGenerator {
        /// <summary>
        /// Overload with a percentage; the next overload takes the same arguments without it.
        /// </summary>
        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage);
        IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content);
        void TrialFinished(string target, TrialResult trialResult);
        int GetMaxDistractors();
    }

    public enum RequirementType {
        knowsNothing, knowsCharacters, knowsAlphabetAndSyllableStructure
    }
}
