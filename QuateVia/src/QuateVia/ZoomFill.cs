using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// A screen fill that zooms out from a point (a level node being entered or left): Zoom is
    /// the scale of the wrapper, which is placed at that point. Without a wrapper the fill's own
    /// transform is scaled.
    /// </summary>
    public class ZoomFill : MonoBehaviour
    {
        [SerializeField]
        private Transform wrapper;

        public bool HasWrapper
        {
            get { return wrapper != null; }
        }

        public Transform Wrapper
        {
            get { return wrapper != null ? wrapper : transform; }
        }

        /// <summary>
        /// The zoom factor (0 = nothing covered); tweened by name.
        /// </summary>
        public float Zoom
        {
            get { return Wrapper.localScale.x; }
            set { Wrapper.localScale = new Vector3(value, value, 1f); }
        }
    }
}
