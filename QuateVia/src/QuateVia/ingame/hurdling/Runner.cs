/*
 * Moves one hurdling racer along x through a state machine that the owning HurdlingGame advances
 * by calling UpdateRunner each frame, after Start has cached the animator, shadow, audio and
 * particles and after GameModule is set. While running, HandleApproachingHurdles takes the nearest
 * standing hurdle in this runner's lane and decides by distance whether it is jumped or knocked
 * down, and for the player (Index 0) whether a trial starts. The runner reads and writes shared
 * race state on GameModule: raceState, trialResult, activeTrial, Winner, PlayerPos and
 * PlayerMustWin. CPU runners set Speed, SpeedMul and their jump chance from their distance to the
 * player.
 */
using UnityEngine;

namespace QuateVia.ingame.hurdling
{
    public class Runner : MonoBehaviour
    {
        static readonly int SPEED_HASH = Animator.StringToHash("Speed");
        static readonly int JUMP_HASH = Animator.StringToHash("JumpTrigger");
        static readonly int SUPER_JUMP_HASH = Animator.StringToHash("SuperJumpTrigger");

        /// <summary>
        /// Four hit-hurdle triggers picked at random; index 3 gets a longer stumble and keeps some
        /// forward speed.
        /// </summary>
        static readonly int[] HIT_HURDLE = {
            Animator.StringToHash("HitHurdle"),
            Animator.StringToHash("HitHurdle2"),
            Animator.StringToHash("HitHurdle3"),
            Animator.StringToHash("HitHurdle4"),
        };

        #region Animation settings

        [SerializeField]
        ScriptableCurve jumpCurve = null;

        [SerializeField]
        SoundSet jumpSound = null;

        [SerializeField]
        GameObject landingParticlesPrefab = null;

        [SerializeField]
        SoundSet landingSound = null;

        ParticleSystem landingParticles;

        #endregion // Animation settings

        #region Instance data
        
        public enum RunnerState { Waiting, Running, Jumping, HittingHurdle, Finishing, Stopped };

        /// <summary>
        /// Counts up to animDuration in the Jumping and HittingHurdle states; a negative start
        /// value delays the jump.
        /// </summary>
        float animTime;
        float animDuration;
        float jumpHeight;
        Transform shadowTransform;
        Vector3 origShadowPos;
        /// <summary>
        /// Armed while the player is still far from a hurdle and cleared when the trial starts, so
        /// it must be re-armed from beyond the activation distance before another trial can start.
        /// </summary>
        bool canStartTrial;
        float stumbleSpeed;
        float stumbleAdvance;
        /// <summary>
        /// A CPU runner rolls its jump decision once per hurdle; set after a failed roll and
        /// cleared when the hurdle is hit.
        /// </summary>
        bool jumpCheckDone;
        avatar.BaseAvatarExpressions facialExpressions;
        AudioSource audioSrc;
        bool soundPlayed;
        avatar.EyeFollower eyeFollower;

        public Animator Animator { get; private set; }
        avatar.AnimatorLookAtTarget LookAt { get; set; }
        public int Index { get; set; }
        public float Speed { get; set; }
        public float SpeedMul { get; set; }
        public bool IsPlayer { get { return Index == 0; } }
        public HurdlingGame GameModule { get; set; }
        public RunnerState State { get; set; }
        public float FinishOffset { get; set; }
        #endregion // Instance data

        void Start()
        {
            Animator = GetComponentInChildren<Animator>(true);
            // Avoid invoking the default animation event handlers
            Animator.fireEvents = false;

            // Instantiated as a child so the particles follow the runner, placed at the prefab's
            // own local offset.
            GameObject landingParticlesObj = Instantiate(landingParticlesPrefab, transform);
            landingParticlesObj.transform.localPosition = landingParticlesPrefab.transform.localPosition;
            landingParticles = landingParticlesObj.GetComponent<ParticleSystem>();

            Speed = 1f;
            State = RunnerState.Waiting;
            shadowTransform = transform.Find("Shadow");
            origShadowPos = shadowTransform.localPosition;
            facialExpressions = GetComponent<avatar.BaseAvatarExpressions>();
            LookAt = Animator.gameObject.AddOrGetComponent<avatar.AnimatorLookAtTarget>();
            // Random 1–2 unit overrun past the finish line before braking starts, so runners stop
            // at varied points.
            FinishOffset = Random.Range(1f, 2f);
            audioSrc = GetComponent<AudioSource>();
            // Disabled until the first jump sound enables it.
            audioSrc.enabled = false;
            eyeFollower = GetComponentInChildren<avatar.EyeFollower>();

            if (eyeFollower != null) {
                eyeFollower.lookAtOffset = new Vector3(0f, 0.7f, 0f);
            }
        }

        void Jump(bool superJump)
        {
            Animator.SetTrigger(superJump ? SUPER_JUMP_HASH : JUMP_HASH);
            State = RunnerState.Jumping;
            // Negative animTime holds the clamped curve at its start until it reaches 0, delaying
            // lift-off: a normal jump waits 0.15 s and then spends 0.9 s on the curve, a super
            // jump 0.35 s and 0.8 s at 1.5 instead of 1 times the curve height.
            animTime = superJump ? -0.35f : -0.15f;
            animDuration = superJump ? 0.8f : 0.9f;
            jumpHeight = superJump ? 1.5f : 1f;
            facialExpressions.SetCurrentExpression(superJump ? avatar.ExpressionName.HappyJump : avatar.ExpressionName.Glad, 4f);
            soundPlayed = false;
        }

        void HitHurdle()
        {
            // Random.Range with ints excludes the upper bound, so triggerInd is 0–3.
            int triggerInd = Random.Range(0, HIT_HURDLE.Length);
            Animator.SetTrigger(HIT_HURDLE[triggerInd]);
            State = RunnerState.HittingHurdle;
            animTime = 0;
            animDuration = triggerInd == 3 ? 1.25f : 1.1f;
            // Speed the recovery lerp starts from, 0.2–0.3 below the speed at impact.
            stumbleSpeed = Speed - Random.Range(0.2f, 0.3f);
            stumbleAdvance = triggerInd == 3 ? 0.4f : 0;

            var expression = avatar.ExpressionName.Disappointed;
            // 0–3, one value per case below.
            int randomInd = Random.Range(0, 4);

            switch (randomInd)
            {
                case 0:
                    expression = avatar.ExpressionName.Disappointed;
                    break;
                case 1:
                    expression = avatar.ExpressionName.Sad;
                    break;
                case 2:
                    expression = avatar.ExpressionName.Angry;
                    break;
                case 3:
                    expression = avatar.ExpressionName.Surprised;
                    break;
            }
            facialExpressions.SetCurrentExpression(expression, 4f);
        }

        public void UpdateRunner(float dt, System.Collections.Generic.List<Hurdle> hurdles, float timeScale)
        {
            if (eyeFollower != null) {
                // Gaze position is kept 5 units ahead each frame; lookAt is set separately to a
                // hurdle or the winner.
                eyeFollower.lookAtPosition = transform.position + new Vector3(5, 0, 0);
            }

            var newPos = transform.position;

            // Animator playback follows the race time scale.
            Animator.speed = timeScale;

            switch (State)
            {
                case RunnerState.Waiting:
                    Animator.SetFloat(SPEED_HASH, 0);
                    break;
                case RunnerState.Running:
                    Animator.SetFloat(SPEED_HASH, Speed);

                    HandleApproachingHurdles(hurdles, dt);

                    // Running switches to Finishing only once the race itself is finishing and
                    // this runner is past the finish line.
                    if (GameModule.raceState == HurdlingGame.RaceState.Finishing && newPos.x > GameModule.FinishLinePos.x)
                    {
                        State = RunnerState.Finishing;
                    }

                    break;
                case RunnerState.Jumping:
                    animTime += dt;
                    // y is set absolutely from the curve on 0..1 progress; after landing it stays
                    // at the curve's end value times jumpHeight, since other states leave y
                    // untouched.
                    newPos.y = jumpCurve.Evaluate(Mathf.Clamp01(animTime / animDuration)) * jumpHeight;
                    // The take-off sound waits for the delay to pass; soundPlayed stops it
                    // repeating.
                    if (animTime >= 0 && !soundPlayed) {
                        PlayJumpSound(false);
                    }
                    if (animTime >= animDuration)
                    {
                        landingParticles.Play();
                        PlayJumpSound(true);
                        State = RunnerState.Running;

                        if (!IsPlayer) {
                            // CPU catch-up after landing: a runner 4 units behind the player gets
                            // Speed 1 + 4 × 0.05 = 1.2; one level with or ahead of the player gets
                            // 1.
                            var diff = newPos.x - GameModule.PlayerPos.x;
                            if (diff < 0)
                                Speed = 1 + diff * -0.05f;
                            else
                                Speed = 1;

                            // CPU runner must not win (may happen if player jumped on the final hurdle)
                            if (GameModule.PlayerMustWin) {
                                Speed = 1f;
                            }
                        }

                        if (eyeFollower != null) {
                            eyeFollower.lookAt = null;
                        }
                    }
                    break;
                case RunnerState.HittingHurdle:
                    animTime += dt;
                    // For the first 70% of the stumble the runner moves at stumbleAdvance (0, or
                    // 0.4 for the fourth animation).
                    if (animTime < animDuration * 0.7f)
                    {
                        Speed = stumbleAdvance;
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }
                    else
                    {
                        // The remaining 30% lerps from stumbleSpeed toward 1, but aniTime only
                        // reaches 0.3/0.7 ≈ 0.43: from stumbleSpeed 0.75, Speed ends near 0.86
                        // before it is set to 1 below.
                        var aniTime = (animTime - 0.7f * animDuration) / (animDuration * 0.7f);
                        Speed = Mathf.Lerp(stumbleSpeed, 1, aniTime);
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }

                    if (animTime >= animDuration)
                    {
                        State = RunnerState.Running;
                        Speed = 1;

                        if (!IsPlayer) {
                            var diff = newPos.x - this.GameModule.PlayerPos.x;
                            // CPU SpeedMul after a stumble: random 1.7–1.9, set to 1.7 when the
                            // player must win or this runner leads by more than 1 unit, and to 1.3
                            // when the player must win and this runner leads at all.
                            this.SpeedMul = Random.Range(1.7f, 1.9f);
                            if (this.GameModule.PlayerMustWin || diff > 1f) {
                                this.SpeedMul = 1.7f;
                            }
                            if (this.GameModule.PlayerMustWin && diff > 0f) {
                                this.SpeedMul = 1.3f;
                            }
                        }
                    }
                    break;
                case RunnerState.Finishing:
                    // Braking starts only past FinishLinePos.x + FinishOffset; before that the
                    // runner keeps its speed.
                    if (newPos.x > GameModule.FinishLinePos.x + FinishOffset)
                    {
                        // The first runner to reach its braking point is recorded as winner and
                        // brakes more gently (1.5 per second against 1.7): from Speed 1 the winner
                        // stops after about 0.66 s.
                        if (GameModule.Winner == null)
                        {
                            GameModule.Winner = this;
                        }

                        var friction = GameModule.Winner == this ? 1.5f : 1.7f;

                        Speed -= friction * dt;
                        if (Speed <= 0.01f)
                        {
                            State = RunnerState.Stopped;
                        }
                    }
                    Animator.SetFloat(SPEED_HASH, Speed);
                    break;
            }

            // Waiting and Stopped runners do not move; every other state advances x by Speed ×
            // SpeedMul × dt.
            if (State == RunnerState.Running || State == RunnerState.Jumping || State == RunnerState.HittingHurdle || State == RunnerState.Finishing)
            {
                newPos.x += Speed * SpeedMul * dt;
                transform.position = newPos;
            }

            var newShadowPos = origShadowPos;
            // The shadow slides in proportion to jump height (3 and 2 times y), then its world y
            // is pinned at 0.01 so it stays on the ground.
            newShadowPos.x -= newPos.y * 3f;
            newShadowPos.z += newPos.y * 2f;

            shadowTransform.localPosition = newShadowPos;
            newShadowPos = shadowTransform.position;
            newShadowPos.y = 0.01f;
            shadowTransform.position = newShadowPos;
        }

        void HandleApproachingHurdles(System.Collections.Generic.List<Hurdle> hurdles, float dt)
        {
            Vector3 pos = transform.position;
            bool player = IsPlayer;

            // Only standing hurdles in this runner's lane, at or ahead of it, are considered;
            // Ignore marks a hurdle already jumped or knocked down.
            Hurdle hurdle = FindNearestHurdle(pos, hurdles);
            if (hurdle == null || hurdle.Ignore)
                return;
            if (eyeFollower != null) {
                eyeFollower.lookAt = hurdle.transform;
            }

            float dist = hurdle.transform.position.x - pos.x;
            if (player)
            {
                // Activate trial when player gets close enough
                var trialActivationDist = AdjustDistance(5f, dt);
                // The trial is armed while the hurdle is still beyond about 5 units and the race
                // is running.
                if (dist > trialActivationDist && GameModule.raceState == HurdlingGame.RaceState.Running)
                {
                    canStartTrial = true;
                }
            }
            else if (!player && !jumpCheckDone)
            {
                // Decide whether to jump (or miss the hurdle altogether) when the CPU character approaches it
                var jumpCheckDist = AdjustDistance(1.25f, dt);
                if (dist < jumpCheckDist)
                {
                    // q starts uniform in 0..1, and the runner jumps when it ends at 0.5 or more.
                    var q = UnityEngine.Random.value;

                    // Behind the player the chance rises fast: 2 units behind adds 0.5, so the
                    // jump is certain; ahead it falls by 0.05 per unit.
                    var diff = pos.x - this.GameModule.PlayerPos.x;
                    if (diff < 0f) {
                        q -= diff * 0.25f;
                    }
                    else {
                        q -= diff * 0.05f;
                    }

                    // When the player must win, a leading CPU runner never jumps and a trailing
                    // one has q halved.
                    if (this.GameModule.PlayerMustWin) {
                        if (diff > 0f)
                            q = 0f;
                        else
                            q *= 0.5f;
                    }

                    if (q >= 0.5f)
                    {
                        // A quarter of CPU jumps are super jumps.
                        Jump(UnityEngine.Random.value < 0.25f);
                        hurdle.Ignore = true;
                    }
                    else
                    {
                        // A failed roll is not retried, so the runner runs on into the hit check.
                        jumpCheckDone = true;
                    }
                }
            }
            // The hit check runs before the player's jump check, so a hurdle still standing within
            // about 0.4 units is knocked down that frame.
            if (!hurdle.Ignore)
            {
                // Hit detection
                var hitDist = AdjustDistance(0.4f, dt);
                if (dist < hitDist)
                {
                    hurdle.FallDown(this);
                    hurdle.Ignore = true;
                    // Reset for the next hurdle's jump roll.
                    jumpCheckDone = false;
                    HitHurdle();
                }
            }

            if (player) {
                // Show trial when close enough to the hurdle (if it was not jumped over or fallen down)
                var trialDisplayDist = AdjustDistance(3f, dt);
                // A trial starts only when armed, when the game wants one, while the race is
                // running and with no trial active; the race then waits in InTrial.
                if (dist < trialDisplayDist && !hurdle.Ignore && canStartTrial && GameModule.NeedToGenerateTrial
                    && GameModule.raceState == HurdlingGame.RaceState.Running && GameModule.activeTrial == null)
                {
                    GameModule.trialBehaviour.StartTrial(0);
                    GameModule.raceState = HurdlingGame.RaceState.InTrial;
                    canStartTrial = false;
                }

                // jump over hurdle depending on trial result
                var jumpCheckAnswerDist = AdjustDistance(1.25f, dt);
                var minDist = AdjustDistance(0.6f, dt);
                var superJumpDist = AdjustDistance(0.8f, dt);
                // Only a first-try correct answer jumps, and only within the 0.6–1.25 band; a
                // super jump also needs more than 0.8 distance and a 25% roll. Closer than 0.6 the
                // hurdle is left to the hit check.
                if (dist < jumpCheckAnswerDist && dist > minDist && !hurdle.Ignore && GameModule.trialResult == TrialResult.CorrectOnFirst)
                {
                    Jump(dist > superJumpDist && UnityEngine.Random.value < 0.25f);
                    hurdle.Ignore = true;
                }
            }
        }

        /// <summary>
        /// Turns body and head partly toward the winner and holds an Impressed or Happy face,
        /// chosen at even odds.
        /// </summary>
        internal void LookAtWinner(Transform winner)
        {
            this.LookAt.lookAtBodyWeight = 0.2f;
            this.LookAt.lookAtHeadWeight = 0.5f;
            this.LookAt.StartLookingAt(winner, Random.Range(0.33f, 0.7f));
            this.LookAt.SetCurrentLookAtTargetPos(transform.position + new Vector3(2, 0.7f, 0));
            this.facialExpressions.SetCurrentExpression(Random.value < 0.5f ? avatar.ExpressionName.Impressed : avatar.ExpressionName.Happy);
            this.facialExpressions.holdExpression = true;

            if (eyeFollower != null) {
                eyeFollower.lookAt = winner.transform;
            }
        }

        /// <summary>
        /// Holds a laughing expression and aims the eyes 1.25 units below the target.
        /// </summary>
        internal void SetWinningExpression(Transform target) {
            facialExpressions.SetCurrentExpression(avatar.ExpressionName.Laugh);
            facialExpressions.holdExpression = true;

            if (eyeFollower != null) {
                eyeFollower.lookAt = target;
                eyeFollower.lookAtOffset = new Vector3(0, -1.25f, 0);
            }
        }

        /// <summary>
        /// Plays only when jumpSound is assigned, using landingSound for landings; soundPlayed is
        /// set either way so the take-off branch does not retry each frame.
        /// </summary>
        void PlayJumpSound(bool landing) {
            if (jumpSound != null) {
                audioSrc.enabled = true;
                audioSrc.clip = landing ? landingSound.GetRandomClip() : jumpSound.GetRandomClip();
                audioSrc.pitch = Random.Range(0.9f, 1.1f);
                audioSrc.Play();
            }
            soundPlayed = true;
        }

        /// <summary>
        /// Calls are removed unless UNITY_EDITOR is defined; when check is true it draws a 2-unit
        /// line across z at dist in front of the hurdle.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        static void DebugDistance(Hurdle hurdle, float dist, Color col, bool check)
        {
            if (check)
            {
                UnityEngine.Debug.DrawLine(hurdle.transform.position - new Vector3(dist, 0, 1),
                    hurdle.transform.position - new Vector3(dist, 0, -1), col);
            }
        }

        internal Hurdle FindNearestHurdle(Vector3 pos, System.Collections.Generic.List<Hurdle> hurdles)
        {
            var minDist = float.MaxValue;
            Hurdle result = null;
            foreach (var h in hurdles)
            {
                // Hurdles with a different Index and fallen ones are skipped; dist >= 0 excludes
                // hurdles already behind.
                if (Index != h.Index || h.FallenDown)
                    continue;

                var dist = h.transform.position.x - pos.x;
                if (dist >= 0 && dist < minDist)
                {
                    minDist = dist;
                    result = h;
                }
            }
            return result;
        }

        /// <summary>
        /// Widens a threshold by the distance this runner covers in the current step, e.g. Speed 1,
        /// SpeedMul 1.8 and dt 0.02 add 0.036, so a threshold is not stepped over between frames.
        /// </summary>
        private float AdjustDistance(float dist, float dt)
        {
            return dist + (Speed * SpeedMul * dt);
        }
    }
}
