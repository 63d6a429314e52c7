/*
 * Animates a train cart that serves as a trial object. AnimateTrainCart spins the wheels, sways
 * the cart with its x position, and then plays either a pulse or a one-second swing; it steps time
 * by Time.deltaTime, so it belongs in a per-frame update. MarkAnswer shows the correct or the
 * wrong marker and picks the pulse for a right answer or the swing for a wrong one.
 * ResetTrialObject hides both markers and stops the pulse.
 */
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.ingame.traingame {
    public class TrainTrialObject : SimpleTrialObject {
        [Header("Train Trial Object")]
        [SerializeField] private GameObject correctMarker;
        [SerializeField] private GameObject wrongMarker;

        [SerializeField] private ScriptableCurve swingAnimCurve;

        [SerializeField] private Transform[] wheels;

        private float time;
        private bool wrongAnswerAnim;

        public bool Marked { get; set; }

        public float WheelRotation { get; set; }

        private float swayPhaseMul;
        public bool Pulsing { get; set; }
        /// <summary>
        /// A long cart sways at 0.85 of the phase. Until this is set the multiplier is 0, so the
        /// cart does not sway.
        /// </summary>
        public bool IsShortCart { set { this.swayPhaseMul = value ? 1.0f : 0.85f; } }

        public void AnimateTrainCart(float trainSpeed) {
            WheelRotation += 50.0f * trainSpeed;
            // Wraps the angle. At speed 2 a step is 100 degrees, so 350 becomes 450 and then 90.
            if (WheelRotation > 360.0f) WheelRotation -= 360.0f;
            foreach (var wheel in wheels) wheel.eulerAngles = new Vector3(0.0f,0.0f, WheelRotation);
            transform.localEulerAngles = new Vector3(Mathf.Sin((transform.position.x + 100.0f) * swayPhaseMul) * 1.0f, 0.0f, 0.0f);

            if (Pulsing) {
                time += Time.deltaTime * 10.0f;
                float v = 1.0f + Mathf.Sin(time) * 0.025f;
                transform.localScale = new Vector3(v, v, v);
            } else if (wrongAnswerAnim) {
                time += Time.deltaTime;
                if (time >= 1.0f) { wrongAnswerAnim = false; transform.localRotation = Quaternion.identity; return; }
                transform.localEulerAngles = new Vector3(swingAnimCurve.Evaluate(time) * 5.0f, 0.0f, 0.0f);
            }
        }

        public void MarkAnswer(bool correct) {
            this.Marked = true;
            this.correctMarker.SetActive(correct);
            this.wrongMarker.SetActive(!correct);
            this.Pulsing = correct;
            if (!correct) { time = 0.0f; wrongAnswerAnim = true; }
        }

        public override void ResetTrialObject() {
            base.ResetTrialObject();
            this.correctMarker.SetActive(false);
            this.wrongMarker.SetActive(false);
            this.Marked = false;
            this.Pulsing = false;
            this.time = 0.0f;
        }
    }
}
