using System.Collections.Generic;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Chooses the adventure map's next quest: the first quest (in the given order) that the
    /// player has not completed, or null when all are done.
    /// </summary>
    public class QuestChooser {
        public virtual string ChooseQuest(IList<string> questIds, ICollection<string> completedQuestIds, System.Random random) {
            foreach (string id in questIds) {
                if (!completedQuestIds.Contains(id)) {
                    return id;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Ekapeli's quests come in random order: any quest not completed yet, and once all are
    /// completed, any quest again, so the map always has one to give.
    /// </summary>
    public class EkapeliQuestChooser : QuestChooser {
        public override string ChooseQuest(IList<string> questIds, ICollection<string> completedQuestIds, System.Random random) {
            List<string> open = new List<string>();
            foreach (string id in questIds) {
                if (!completedQuestIds.Contains(id)) {
                    open.Add(id);
                }
            }
            if (open.Count == 0) {
                open.AddRange(questIds);
            }
            return open.Count == 0 ? null : open[random.Next(open.Count)];
        }
    }
}
