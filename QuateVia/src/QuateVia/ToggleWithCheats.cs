/*
 * Subscribes Apply to Ekapeli's cheat toggle while the component is enabled and unsubscribes on
 * disable; Apply sets each listed object's active state to the cheat flag.
 */
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Shows toggleObjects only while cheats are enabled, following every change of
    /// Ekapeli.CheatsEnabled.
    /// </summary>
    public class ToggleWithCheats : MonoBehaviour
    {
        public GameObject[] toggleObjects = new GameObject[0];

        private void OnEnable()
        {
            Ekapeli.cheatsToggledListener += Apply;
            // Applies the current flag at once, so the objects match it on enable and not only
            // after the next change.
            Apply(Ekapeli.CheatsEnabled);
        }

        private void OnDisable()
        {
            Ekapeli.cheatsToggledListener -= Apply;
        }

        private void Apply(bool cheatsEnabled)
        {
            foreach (GameObject toggled in toggleObjects)
            {
                // Empty slots in the array are skipped.
                if (toggled != null)
                {
                    toggled.SetActive(cheatsEnabled);
                }
            }
        }
    }
}
