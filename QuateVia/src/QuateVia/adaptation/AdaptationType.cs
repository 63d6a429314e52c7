/*
 * Names the adaptation systems a level can use, with UNDEFINED as 0.
 */
namespace QuateVia.adaptation
{
    public enum AdaptationType
    {
        /// <summary>
        /// The members after this one take implicit values in order, from CategoryAdaptation as 1
        /// to VariableLengthLevelAdaptation as 32. Inserting or reordering a member therefore
        /// renumbers every member after it, and a number that was stored earlier would then name a
        /// different adaptation.
        /// </summary>
        UNDEFINED=0,
        CategoryAdaptation,
        SentenceFormingAdaptation,
        GroupedSetsAdaptation,
        PseudoRandomAdaptation,
        PictureLocationGame,
        TempleGameAdaptation,
        FlashingWordsAdaptation,
        WritingMissingPartAdaptation,
        AuditoryDurationWritingAdaptation,
        FreestyleFormingAdaptation,
        AuditoryDurationAdaptation,        
        SentenceAdaptation,
        RandomTestAdaptation,
        EkapeliAlkuWordAdaptation,
        EkapeliAlkuSynonymAdaptation,
        EkapeliAlkuFluencyAdaptation,
        AuditoryDetection,
        LetterAdaptation,
        LetterSoundTestAdaptation,
        DimensionAdaptation,
        StoryAdaptation,
        WordFormingAdaptation,
        PictureMatchingAdaptation,
        MemorySpanTaskAdaptation,
        SpelEttDimensionAdaptation,
        SoundAssemblyAdaptation,
        MemoryGameAdaptation,
        CookingGameAdaptation,
        StoryDemoAdaptation,
        JoinDemoAdaptation,
        GeneralDimensionAdaptation,
        VariableLengthLevelAdaptation
    }
}
