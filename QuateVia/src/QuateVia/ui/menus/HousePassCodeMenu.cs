namespace QuateVia.ui.menus
{
    /// <summary>
    /// Pad of a house pass code (PINType.HousePassCode): four of twelve pictures, each kept as a
    /// letter A-L (so the code is never all digits, which tells it from a PIN).
    /// </summary>
    public class HousePassCodeMenu : PINBaseMenu
    {
        protected override string KeySymbols
        {
            get { return "ABCDEFGHIJKL"; }
        }

        protected override int CodeLength
        {
            get { return 4; }
        }
    }
}
