using QuateVia.adaptation;

namespace QuateVia.ingame.freestyleforming
{
    /// <summary>
    /// Tells the freestyle forming game whether the player knows an item: a text is known when
    /// every letter in it is one the player knows.
    /// </summary>
    public class FreeStyleItemKnownChecker
    {
        public virtual bool IsItemKnown(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return false;
            }
            foreach (char c in item)
            {
                if (char.IsLetter(c) && !CurrentPlayerKnowledge.IsItemKnown(c.ToString()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
