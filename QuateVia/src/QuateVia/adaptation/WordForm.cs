/*
 * Grammatical word forms counted from 0; NUM_FORMS equals their count, eight, and Unknown is -1.
 */
using Localization;
using SaveDataSerializer;


namespace QuateVia.adaptation {
    public enum WordForm {
        Unknown = -1, Nominative, Genitive, Partitive, Elative, ElativePlural, Accusative, Dative, Compound, NUM_FORMS
    }


} // Namespace
