/*
 * Builds synthetic word trials for tests. A seeded System.Random picks six-letter item names from
 * a fixed alphabet, so the same seed gives the same sequence of trials. Each trial holds one
 * target item followed by five non-target items, all upper case.
 */
using System.Linq;
using QuateVia.adaptation;

namespace QuateVia.UnitTest
{
    using QuateVia.avatar;
    using System;
    using System.Text;
    using UnityEngine;
    
    public class FakeLevelHelper
    {
        System.Random random;
        /// <summary>
        /// The default seed 0 still gives a repeatable sequence.
        /// </summary>
        public FakeLevelHelper(int seed = 0)
        {
            random = new System.Random(seed);
        }

        const string _chars = "abcdefghijklmnopqrstuvwxyzåäö";
        
        public Trial CreateFakeTrial()
        {
            Trial trial = new Trial();

            trial.ItemCase = ItemCase.UPPER;
            trial.contentType = ContentType.Words;

            var name = GetRandomItemName();
            // The same random string serves as both of the item's first two constructor arguments.
            TrialItem relevantItem = new TrialItem(name, name, null);
            relevantItem.isTarget = true;
            trial.AddItem(relevantItem);

            for (int i = 0; i < 5; i++)
            {
                name = GetRandomItemName();
                trial.AddItem(new TrialItem(name, name, null));
            }

            return trial;
        }

        private string GetRandomItemName(){
            var builder = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                // Each of the six characters is drawn uniformly from the 29-character alphabet.
                builder.Append(_chars[random.Next(0, _chars.Length)]);
            }
            return builder.ToString();
        }
    }
}
