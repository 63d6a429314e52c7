using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.hurdling {
    /// <summary>
    /// One hurdle of a lane (Index is the lane, the runner's index). A runner that hits it knocks
    /// it over; HurdlingGame moves whole sets of four ahead again (ResetHurdle) once they are
    /// behind the camera.
    /// </summary>
    public class Hurdle : MonoBehaviour {
        /// <summary>Degrees per second a knocked hurdle falls at.</summary>
        private const float FALL_SPEED = 360f;
        private const float FALLEN_ANGLE = -90f;

        /// <summary>The lane, the same as the index of the runner running in it.</summary>
        public int Index { get; set; }

        /// <summary>The four hurdles of the row this one belongs to.</summary>
        public List<Hurdle> HurdleSet { get; set; }

        /// <summary>The position it was made at; a reset keeps its height and lane.</summary>
        public Vector3 OrigPosition { get; set; }

        /// <summary>True once it is jumped over or knocked down, so runners pay it no more heed.</summary>
        public bool Ignore { get; set; }

        public bool FallenDown { get; private set; }

        private Quaternion origRotation;
        private bool rotationKnown;
        private float fallAngle;

        private void Awake() {
            origRotation = transform.localRotation;
            rotationKnown = true;
        }

        /// <summary>Knocks the hurdle over (the runner hit it).</summary>
        public void FallDown(Runner runner) {
            if (FallenDown) {
                return;
            }
            FallenDown = true;
            fallAngle = 0f;
        }

        /// <summary>Moves a falling hurdle on by the race's time step.</summary>
        public void UpdateHurdle(float dt) {
            if (!FallenDown || fallAngle <= FALLEN_ANGLE) {
                return;
            }
            fallAngle = Mathf.Max(FALLEN_ANGLE, fallAngle - FALL_SPEED * dt);
            transform.localRotation = origRotation * Quaternion.Euler(0f, 0f, fallAngle);
        }

        /// <summary>Stands the hurdle up again where it now is, in its own lane and height, for the next runners.</summary>
        public void ResetHurdle() {
            if (!rotationKnown) {
                origRotation = transform.localRotation;
                rotationKnown = true;
            }
            FallenDown = false;
            Ignore = false;
            fallAngle = 0f;
            transform.localRotation = origRotation;
            Vector3 pos = transform.position;
            transform.position = new Vector3(pos.x, OrigPosition.y, OrigPosition.z);
            gameObject.SetActive(true);
        }
    }
}
