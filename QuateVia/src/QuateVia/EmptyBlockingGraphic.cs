using UnityEngine.UI;

namespace QuateVia
{
    /// <summary>
    /// An invisible UI graphic that only catches pointer raycasts (while raycastTarget is on), so
    /// what lies under it cannot be clicked.
    /// </summary>
    public class EmptyBlockingGraphic : Graphic
    {
    }
}
