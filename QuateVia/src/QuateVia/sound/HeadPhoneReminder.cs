using System.Collections;
using UnityEngine;

namespace QuateVia.sound
{
    /// <summary>
    /// Reminds to put the headphones on when a player has just been selected: the level selector
    /// scene holds one, which shows its reminder (and plays its sound) for showTime seconds the
    /// first time it starts after a selection, and not again until the next selection.
    /// </summary>
    public class HeadPhoneReminder : MonoBehaviour
    {
        /// <summary>
        /// Set by the player selector when a player is selected; cleared when the reminder shows.
        /// </summary>
        public static bool newPlayerSelected;

        public GameObject reminder;
        public AudioClip reminderSound;
        public float showTime = 3f;

        /// <summary>
        /// Whether the reminder is showing now.
        /// </summary>
        public bool Showing { get; private set; }

        private void Start()
        {
            if (newPlayerSelected)
            {
                newPlayerSelected = false;
                StartCoroutine(ShowReminder());
            }
            else if (reminder != null)
            {
                reminder.SetActive(false);
            }
        }

        private IEnumerator ShowReminder()
        {
            Showing = true;
            if (reminder != null)
            {
                reminder.SetActive(true);
            }
            if (reminderSound != null)
            {
                SoundEngine.Instance.Play(reminderSound);
            }
            yield return new WaitForSeconds(showTime);
            if (reminder != null)
            {
                reminder.SetActive(false);
            }
            Showing = false;
        }
    }
}
