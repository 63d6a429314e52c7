namespace QuateVia.ui.menus
{
    /// <summary>
    /// Pad of a player's PIN (PINType.Default): four digits.
    /// </summary>
    public class PINMenu : PINBaseMenu
    {
        protected override string KeySymbols
        {
            get { return "0123456789"; }
        }

        protected override int CodeLength
        {
            get { return 4; }
        }
    }
}
