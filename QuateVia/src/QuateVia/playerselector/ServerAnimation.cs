using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// The server icon of the player selector: shows the object of the current status (local
    /// user, data coming down, data going up) and hides the others.
    /// </summary>
    public class ServerAnimation : MonoBehaviour
    {
        public enum AnimStatus
        {
            Local,
            Downloading,
            Uploading
        }

        public GameObject localIcon;
        public GameObject downloadingIcon;
        public GameObject uploadingIcon;

        private AnimStatus status = AnimStatus.Local;

        public AnimStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                if (localIcon != null)
                    localIcon.SetActive(value == AnimStatus.Local);
                if (downloadingIcon != null)
                    downloadingIcon.SetActive(value == AnimStatus.Downloading);
                if (uploadingIcon != null)
                    uploadingIcon.SetActive(value == AnimStatus.Uploading);
            }
        }
    }
}
