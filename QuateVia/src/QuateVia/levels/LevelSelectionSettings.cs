/*
 * Carries the settings for picking levels: which level selector to use, the level and assessment
 * stream names, how often assessment repeats, whether levels loop, and the chooser that selects
 * levels.
 */
using QuateVia.game;
using QuateVia.levelchooser;

namespace Quatevia.levels {

    public class LevelSelectionSettings {
        public LevelSelectorType levelSelector;
        public string levelStreamName;
        public string assessmentStreamName;
        public int repeatAssessmentAfterLevels;
        public bool loopLevels;
        public LevelChooser levelChooser;

        /// <summary>
        /// The parameterless constructor leaves levelChooser null and every other field at its type
        /// default.
        /// </summary>
        public LevelSelectionSettings() {}

        public LevelSelectionSettings(LevelSelectorType levelSelectorType, 
            string levelStream = null, 
            string assessmentStream = null, 
            int repeatAssessmentAfterLevels = -1,
            bool loopLevels = false,
            LevelChooser levelChooser=null) {
            this.levelSelector = levelSelectorType;
            this.levelStreamName = levelStream;
            this.assessmentStreamName = assessmentStream;
            this.repeatAssessmentAfterLevels = repeatAssessmentAfterLevels;
            this.loopLevels = loopLevels;
            this.streamAdvanceRequirement = 0;

            this.levelChooser = levelChooser;
            // A null chooser argument is replaced with a DefaultLevelChooser, so this constructor
            // never leaves levelChooser null.
            if(this.levelChooser == null) {
                this.levelChooser = new DefaultLevelChooser();
            }
        }
        
        /// <summary>
        /// Can only be set within the assembly, and starts at 0 when the full constructor is used.
        /// </summary>
        public int streamAdvanceRequirement { get; internal set; }
        
        /**
         * Load levels from dataaccess or levelset.
         * If true, fields assessmentStreamName and repeatAssessmentAfterLevels are unused
         */
        public bool UseLevelSets{ get; internal set; }
    }
}
