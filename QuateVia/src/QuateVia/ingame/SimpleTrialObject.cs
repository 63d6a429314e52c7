namespace QuateVia.ingame
{
    /// <summary>
    /// An item object whose looks are all its own (a train cart, a picture): the base class only
    /// shows, hides and enables it, and it has no text of its own to dim.
    /// </summary>
    public class SimpleTrialObject : BaseTrialObject
    {
    }
}
