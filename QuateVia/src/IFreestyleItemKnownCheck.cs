using QuateVia.ingame;

/// <summary>
/// Interface that is implemented by freestyle item checkers
/// </summary>
public interface IFreestyleItemKnownCheck {
    
    /// <summary>
    /// Returns whether the item of the trial is known.
    /// </summary>
    /// <param name="trialName">The exact word/letter/syllable/sentence</param>
    /// <param name="itemName">Image name for the trial</param>
    /// <returns>True/False depending on if the item is known or not</returns>
    bool IsKnown(string trialName, string itemName);

    /// <summary>
    /// Marks the item known or unknown.
    /// </summary>
    /// <param name="trialName">The exact word/letter/syllable/sentence</param>
    /// <param name="itemName">Image name for the trial</param>
    /// <param name="value">True if item is known, False if item is unknown</param>
    void SetKnown(string trialName, string itemName, bool value);
    
    /// <summary>
    /// Removes information about the items of the trial name provided to this function.
    /// </summary>
    /// <param name="trialName">The exact word/letter/syllable/sentence</param>
    /// <returns>True/False stating if there was any information to clear</returns>
    bool ClearKnowledge(string trialName);
}
