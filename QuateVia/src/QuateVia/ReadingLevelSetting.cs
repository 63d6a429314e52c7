namespace QuateVia
{
    /// <summary>
    /// The reading level a player (or an adult for the player) picks in the settings. Automatic
    /// lets the level chooser follow the player's progress; the others fix the kind of levels.
    /// Stored in the progress under ProgressID.readingLevelSetting: do not reorder.
    /// </summary>
    public enum ReadingLevelSetting
    {
        Automatic = 0,
        Letters = 1,
        Words = 2,
        AuditoryDuration = 3,
        Fluency = 4
    }
}
