using UnityEngine;
namespace QuateVia.ui
{
    /// <summary>
    /// Toggles given objects on and off. Needs to be attached to parent of the objects (or Toggles only one object if attached to it)
    /// </summary>
    public class Blink : MonoBehaviour
    {
        public GameObject[] objects;
        public float interval = 1f;
        private float timer = 0f;

        /// <summary>
        /// Every cycle starts with the objects shown and a fresh timer, so the first toggle hides
        /// them after one interval.
        /// </summary>
        void OnEnable()
        {
            SetObjectsActive(true);
            timer = 0f;
        }

        void OnDisable()
        {
            // Skipped while the game is exiting, when the objects may already be torn down.
            if(!Game.Exited)
                SetObjectsActive(false);
        }

        void Update()
        {
            timer += Time.deltaTime;
            // The timer resets to zero rather than subtracting the interval, so a long frame
            // delays the following toggles instead of catching up.
            if (timer >= interval)
            {
                ToggleObjects();
                timer = 0f;
            }
        }

        private void SetObjectsActive(bool value)
        {
            foreach (var item in objects)
            {
                item.SetActive(value);
            }
        }

        private void ToggleObjects()
        {
            foreach (var item in objects)
            {
                item.SetActive(!item.activeSelf);
            }
        }
    }
}
