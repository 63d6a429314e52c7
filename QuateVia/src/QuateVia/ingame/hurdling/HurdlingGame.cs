/*
 * Runs a lane-based hurdle race in which the player avatar and three randomly dressed opponents
 * run past recycled sets of four hurdles, with trials shown mid-race. Update does the frame work
 * itself: it caps the frame time, eases a time scale toward 0.1 while raceState is InTrial, steps
 * physics by hand with the scaled time and passes that time to hurdles, runners, the race timer,
 * particles and the camera. The race moves from Waiting through Running, InTrial, Finishing and
 * Finished, and HurdlingTrialBehaviour calls PrepareFinishLine once no trials are left. After
 * every runner stops, win and lose animations play and the ending coroutine moves the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.adaptation;
using QuateVia.player;
using QuateVia.game;
using QuateVia.game.Logging;

namespace QuateVia.ingame.hurdling {
    public class HurdlingGame : BaseTrialGame {
        /// <summary>
        /// Serves as the slowest time scale during a trial, as the cap on a frame's delta time in
        /// Update, and as the distance tolerance when hiding hurdles at the finish line.
        /// </summary>
        private const float BULLET_TIME_SCALE = 0.1f;

        [Header("HurdlingGame")]
        [SerializeField]
        private RunningTimer raceTimer;
        [SerializeField]
        private Transform trackLines;
        [SerializeField]
        private Countdown countdown;
        [SerializeField]
        private Transform finishLine;
        [SerializeField]
        private GameObject petSpawner;
        [SerializeField]
        private float cameraTrackingSmooth = 0.3f;
        [SerializeField]
        private float hurdleSpacing = 5f;
        [SerializeField]
        private float trackWidth = 1f;

        [Header("Camera")]
        [SerializeField]
        private Camera trackCamera;
        [SerializeField]
        private float cameraOffset;
        private float cameraVelocity = 0f;

        [Header("Hurdles")]
        [SerializeField]
        private GameObject hurdlePrefab;
        /// <summary>
        /// Z of the first lane; hurdle sets and opponents are laid out in lanes trackWidth apart
        /// starting from here.
        /// </summary>
        [SerializeField]
        private float hurdleStartZ;
        [SerializeField]
        private Transform hurdlesHolder;

        [Header("Opponents")]
        [SerializeField]
        private Transform runnersHolder;
        [SerializeField]
        private GameObject opponentPrefab;
        [SerializeField]
        private List<Color> opponentSkinColors;
        [SerializeField]
        private List<Color> opponentHairColors;
        [SerializeField]
        private List<Color> opponentClothesColors;
        [SerializeField]
        private List<Color> opponentPantsColors;
        [SerializeField]
        private List<WearableItem> opponentItems;
        [SerializeField]
        private List<WearableItem> opponentShoes;
        [SerializeField]
        private List<WearableItem> boyHairItems;
        [SerializeField]
        private List<WearableItem> girlHairItems;

        [Header("Sounds")]
        [SerializeField]
        private AudioClip startPistolSound;
        [SerializeField]
        private AudioClip endingCheers;

        /// <summary>
        /// Internal so HurdlingTrialBehaviour can set it back to Running between trials; Update,
        /// PrepareFinishLine and BulletTime all branch on it.
        /// </summary>
        internal RaceState raceState = RaceState.Waiting;
        /// <summary>
        /// X where the next hurdle set goes; each placed or recycled set pushes it forward by
        /// hurdleSpacing, and PrepareFinishLine puts the finish line there.
        /// </summary>
        private float currentHurdlePos;
        private Runner winner;

        /// <summary>
        /// Set when the race starts and after each trial that leaves more trials, cleared again in
        /// GenerateTrial.
        /// </summary>
        public bool NeedToGenerateTrial { get; set; }
        public Vector3 PlayerPos { get { return playerAvatar.transform.position; } }
        public Vector3 FinishLinePos { get { return finishLine.position; } }
        /// <summary>
        /// True only while raceState is InTrial; Update then eases the time scale down toward
        /// BULLET_TIME_SCALE.
        /// </summary>
        public bool BulletTime { get { return raceState == RaceState.InTrial; } }

        public Runner Winner {
            get { return winner; }
            // Setting a winner cuts every other runner's FinishOffset to 40%, e.g. 2.5 becomes
            // 1.0.
            set {
                winner = value;

                foreach (Runner runner in runners) {
                    if (runner != winner)
                        runner.FinishOffset *= 0.4f;
                }
            }
        }

        public bool PlayerMustWin { get; private set; }

        /// <summary>
        /// Index 0 is the player, added first in CreateOpponents; PrepareFinishLine and Update read
        /// runners[0] as the player.
        /// </summary>
        private List<Runner> runners = new List<Runner>();
        /// <summary>
        /// Every hurdle created, in groups of four per set; hurdles are moved and reset rather than
        /// destroyed.
        /// </summary>
        private List<Hurdle> hurdles = new List<Hurdle>();

        /// <summary>
        /// Scaled time not yet used by manual Physics.Simulate steps; the remainder carries into
        /// the next frame.
        /// </summary>
        private float physicsTime = 0f;
        bool endingAnimPlaying = false;
        /// <summary>
        /// Set when the level ends as Cheated, so the ending coroutine exits without playing.
        /// </summary>
        private bool abortLevelEndAnimation;

        // Time transition
        private float currentBulletTime = 1f;

        // Particle control
        private ParticleSystemManager particleManager;

        public override GameLevel GetLevelForTesting() {
            GameLevel tempLevel = null;

            tempLevel = new GameLevel("HurdlingGame-Timed");
            tempLevel.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

            ApplyFeedbackTestSettings(tempLevel);

            return tempLevel;
        }

        protected override void Awake() {
            base.Awake();

            particleManager = ParticleSystemManager.Instance;

            // Opponents are made here, so runners holds all four entries before the first Update.
            CreateOpponents();

            LevelResultEvent += OnLevelEndedWithResult;
        }

        private void OnLevelEndedWithResult(LevelResult result, List<LogEventParameter> levelResultParams) {
            if (result == LevelResult.Cheated) {
                abortLevelEndAnimation = true;
            }
        }

        protected override void Start() {
            base.Start();

            PlayLevelInstructionsAndStartTrial();

            raceTimer.gameObject.SetActive(false);

            // The first set goes one spacing ahead of the player; after three calls
            // currentHurdlePos sits at player x plus 4 * hurdleSpacing, the slot for the next
            // recycled set.
            currentHurdlePos = playerAvatar.transform.position.x + hurdleSpacing;

            AddHurdles();
            AddHurdles();
            AddHurdles();

            // Update takes over physics stepping so it follows the scaled clock; OnDestroy and the
            // ending coroutine turn automatic simulation back on.
            Physics.autoSimulation = false;
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            Physics.autoSimulation = true;
        }

        protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f) {
            pauseTimeOutTimer = true;

            EventScheduler.Instance.ScheduleEvent(() => {
                PlayLevelInstructions(() => {
                    if (playingLevelInstructions && GameSettings.logging.fullLogs) {
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                    }

                    playingLevelInstructions = false;
                    pauseTimeOutTimer = false;

                    ScheduleStartRace();
                });
            }, delay);
        }

        private void ScheduleStartRace() {
            EventScheduler.Instance.ScheduleEvent(() => {
                countdown.Activate(true);
            }, 1f);

            // The countdown appears after 1 s and the race starts countdownTime + 1 s after
            // scheduling, that is countdownTime after the countdown appears.
            EventScheduler.Instance.ScheduleEvent(StartRace, countdown.countdownTime + 1f);
        }

        private void StartRace() {
            NeedToGenerateTrial = true;

            countdown.gameObject.SetActive(false);

            raceTimer.gameObject.SetActive(true);
            raceTimer.StartTimer();

            raceState = RaceState.Running;

            foreach (Runner runner in runners) {
                runner.State = Runner.RunnerState.Running;
            }

            if (startPistolSound != null) {
                SoundEngine.Instance.Play(startPistolSound, 1f);
            }
        }

        private void CreateOpponents() {
            // The player's Runner is registered as index 0 with a fixed SpeedMul of 1.8, between
            // the opponents' random 1.7 and 1.9.
            Runner player = playerAvatar.GetComponent<Runner>();
            player.Index = 0;
            player.SpeedMul = 1.8f;
            player.GameModule = this;
            runners.Add(player);

            // Clones of an inactive prefab start inactive, so each one's avatar settings are
            // filled in before it is activated; the prefab is reactivated after the loop.
            opponentPrefab.SetActive(false);

            List<ColorCardInfo> eyeColors = ColorsMap.Instance.GetColors(ColorUnlockType.Eyes) as List<ColorCardInfo>;

            // Opponents take the three lanes after hurdleStartZ, e.g. with hurdleStartZ 0 and
            // trackWidth 1 they stand at z 1, 2 and 3, matching hurdle lanes 1 to 3.
            float runnerZ = hurdleStartZ + trackWidth;
            for (int i = 0; i < 3; i++) {
                Vector3 runnerPos = new Vector3(player.transform.position.x, 0f, runnerZ);
                GameObject opponentObject = Instantiate(opponentPrefab, runnerPos, opponentPrefab.transform.rotation,
                    runnersHolder);

                NPCAvatarSettings opponentSettings = opponentObject.GetComponent<NPCAvatarSettings>();

                Runner opponent = opponentObject.GetComponent<Runner>();
                opponent.Index = runners.Count;
                opponent.SpeedMul = Random.Range(1.7f, 1.9f);
                opponent.GameModule = this;
                runners.Add(opponent);

                opponentSettings.Gender = Random.value < 0.5f ? Gender.boy : Gender.girl;

                opponentSettings.SkinColor = PickColor(opponentSkinColors);
                opponentSettings.HairColor = PickColor(opponentHairColors);
                opponentSettings.ClothesColor = PickColor(opponentClothesColors);
                opponentSettings.PantsColor = PickColor(opponentPantsColors);
                opponentSettings.EyeColor = eyeColors[Random.Range(0, eyeColors.Count)].colorARGB.ARGBUIntToColor();

                // Integer Random.Range excludes its upper bound, so head and eyebrow models are 0
                // to 5 and ear models 0 to 4.
                opponentSettings.HeadModel = (HeadModel)Random.Range(0, 6);
                opponentSettings.EarsModel = (EarModel)Random.Range(0, 5);
                opponentSettings.EyeBrowsModel = (EyeBrowModel)Random.Range(0, 6);

                if (Random.value > 0.25f)
                    WearRandomItem(opponentSettings, (opponentSettings.Gender == Gender.boy) ? boyHairItems : girlHairItems);

                // Three or four items, each removed from opponentItems once worn so it is not
                // handed out twice.
                int itemCount = Random.Range(3, 5);
                for (int j = 0; j < itemCount; j++)
                    WearRandomItem(opponentSettings, opponentItems);

                // Shoes stay in the list, so several opponents can wear the same pair.
                WearRandomItem(opponentSettings, opponentShoes, false);

                opponentObject.SetActive(true);

                runnerZ += trackWidth;
            }

            opponentPrefab.SetActive(true);
        }

        /// <summary>
        /// Removes the picked colour from the serialized list, so opponents get distinct colours;
        /// once the list is empty white is returned, e.g. two skin colours for three opponents
        /// leave the third white.
        /// </summary>
        private static Color PickColor(List<Color> colors) {
            if (colors == null || colors.Count <= 0) {
                return Color.white;
            } else {
                int index = Random.Range(0, colors.Count);
                Color c = colors[index];
                colors.RemoveAt(index);
                return c;
            }
        }

        /// <summary>
        /// Adds the chosen item's prefabID to the settings' equipped items; with dontReuse the item
        /// leaves the list, and a null or empty list adds nothing.
        /// </summary>
        private static void WearRandomItem(NPCAvatarSettings settings, List<WearableItem> items, bool dontReuse = true) {
            if (items == null || items.Count <= 0) {
                return;
            } else {
                int index = Random.Range(0, items.Count);
                WearableItem toWear = items[index];
                if (dontReuse) items.RemoveAt(index);
                settings.GetEquippedItems().Add(toWear.prefabID);
            }
        }

        /// <summary>
        /// Builds one set of four hurdles across the lanes at currentHurdlePos; all four share one
        /// HurdleSet list, which Update uses to recycle the set as a unit.
        /// </summary>
        private void AddHurdles() {
            float hurdleZ = hurdleStartZ;

            List<Hurdle> hurdleList = new List<Hurdle>(4);

            for (int i = 0; i < 4; i++) {
                GameObject hurdleObj = Instantiate(hurdlePrefab, new Vector3(currentHurdlePos, 0f, hurdleZ),
                    hurdlePrefab.transform.rotation, hurdlesHolder);

                Hurdle hurdle = hurdleObj.GetComponent<Hurdle>();
                hurdles.Add(hurdle);
                hurdleList.Add(hurdle);
                hurdle.HurdleSet = hurdleList;

                hurdle.Index = i;
                hurdle.OrigPosition = hurdle.transform.position;

                hurdleZ += trackWidth;
            }

            currentHurdlePos += hurdleSpacing;
        }

        /// <summary>
        /// Clears the trial flag, builds a line trial into activeTrial with clicks routed to
        /// itemBehaviour.ItemClicked, and plays its instruction at once.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial() {
            NeedToGenerateTrial = false;

            PositioningItemFactory fact = trialItemFactory as PositioningItemFactory;

            SetTrialInstruction();

            fact.GenerateLineTrial(activeTrial, 0,
                new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked), false);

            PlayTrialInstruction(0f, null, false);

            return activeTrial.Items;
        }

        /// <summary>
        /// Moves into Finishing, places the finish line at the next free hurdle slot with the pet
        /// spawner 2 units past it, and sets levelAnimPlaying, which Update clears once the race is
        /// Finished and the ending coroutine waits on.
        /// </summary>
        internal void PrepareFinishLine() {
            raceState = RaceState.Finishing;

            finishLine.gameObject.SetActive(true);

            Vector3 finishPos = finishLine.position;
            finishPos.x = currentHurdlePos;
            finishLine.position = finishPos;

            levelAnimPlaying = true;

            Vector3 petSpawnPos = petSpawner.transform.position;
            petSpawnPos.x = finishPos.x + 2f;
            petSpawner.transform.position = petSpawnPos;

            // Shorten the camera offset
            cameraOffset *= 0.25f;

            // Hide hurdles at or beyond the finish line
            Vector3 finishPos2 = finishLine.position;
            for (int i = 0; i < hurdles.Count; i++) {
                Hurdle hurdle = hurdles[i];

                if (!hurdle.gameObject.activeSelf)
                    continue;

                Vector3 pos = hurdle.transform.position;
                // Only X is compared, so all four hurdles of a set at or past the finish are
                // hidden together.
                if (Mathf.Abs(pos.x - finishPos2.x) < BULLET_TIME_SCALE || pos.x > finishPos2.x) {
                    hurdle.gameObject.SetActive(false);
                    hurdle.Ignore = true;
                }
            }

            // The current trial counts as wrong unless it was correct on the first try; with zero
            // in total the player is favoured below.
            int numberOfTotalWrongTrials = wrongTrialsInLevel;
            if (trialResult != TrialResult.CorrectOnFirst)
                numberOfTotalWrongTrials++;

            if (numberOfTotalWrongTrials <= 0) {
                // No wrong trials: give the player a small speed boost
                PlayerMustWin = true;

                // Turns false if any opponent is already ahead; the player then gets 1.04 instead
                // of 1.01 and opponents' SpeedMul is capped at 1.5 instead of 1.7, e.g. an
                // opponent at 1.85 drops to 1.5.
                bool playerMustWin = true;
                float playerX = runners[0].transform.position.x;
                foreach (Runner runner in runners) {
                    if (runner.IsPlayer)
                        continue;

                    float opponentX = runner.transform.position.x - playerX;
                    if (opponentX > 0f) {
                        playerMustWin = false;
                        break;
                    }
                }

                foreach (Runner runner in runners) {
                    if (runner.IsPlayer) {
                        runner.Speed = playerMustWin ? 1.01f : 1.04f;
                    } else {
                        runner.SpeedMul = Mathf.Min(playerMustWin ? 1.7f : 1.5f, runner.SpeedMul);
                        if (runner.Speed > 1f)
                            runner.Speed = 1f;
                    }
                }
            }
        }

        protected override IEnumerator PlayEndingAnimationRoutine() {
            // Restoring automatic physics also stops Update's manual stepping, which runs only
            // while autoSimulation is off.
            Physics.autoSimulation = true;

            if (levelWasSkipped || abortLevelEndAnimation) {
                yield break;
            }

            // Wait until the race ends
            while (levelAnimPlaying)
                yield return null;

            if (abortLevelEndAnimation || Winner == null) {
                yield break;
            }

            endingAnimPlaying = true;

            // Target is 0.5 ahead of the player, 2 lower, 2.5 further along z and tilted 4.5
            // degrees; the move takes 5 s and the rotation starts 0.5 s later, while
            // endingAnimPlaying keeps UpdateCamera out of the way.
            Vector3 camPos = trackCamera.transform.position;
            camPos.x = playerAvatar.transform.position.x + 0.5f;
            camPos.y -= 2f;
            camPos.z += 2.5f;

            Vector3 camRot = trackCamera.transform.localEulerAngles;
            camRot.x -= 4.5f;

            GoKitLite.instance.positionTo(trackCamera.transform, 5f, camPos)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            GoKitLite.instance.localRotationTo(trackCamera.transform, 5f, camRot)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut)
                .setDelay(0.5f);

            // The routine ends 6 s after the camera move starts; victory music plays at 4 s only
            // if the player won.
            yield return new WaitForSeconds(4f);

            if (levelSounds.victoryMusic != null && Winner.IsPlayer) {
                SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f);
            }

            yield return new WaitForSeconds(2f);
        }

        protected override void Update() {
            base.Update();

            // Frame time is capped at 0.1 s, then scaled by the eased time scale, e.g. easing from
            // 1 toward 0.1 at 0.02 s per frame gives 1 + (0.1 - 1) * 0.02 * 3 = 0.946, so that
            // frame's deltaTime becomes 0.0189.
            float deltaTime = Mathf.Min(BULLET_TIME_SCALE, Time.deltaTime);

            float finalBulletTime = (BulletTime) ? BULLET_TIME_SCALE : 1f;
            float deltaBulletTime = finalBulletTime - currentBulletTime;
            float newBulletTime = Mathf.Clamp(currentBulletTime + deltaBulletTime * deltaTime * 3f, BULLET_TIME_SCALE, 1f);
            currentBulletTime = newBulletTime;
            deltaTime *= newBulletTime;

            // Steps are 15% of fixedDeltaTime; with 0.02 that is 0.003, so 0.0189 of scaled time
            // gives six steps and carries 0.0009 in physicsTime.
            if (!Physics.autoSimulation) {
                physicsTime += deltaTime;
                float dt = Time.fixedDeltaTime * 0.15f;

                while (physicsTime >= dt) {
                    physicsTime -= dt;

                    Physics.Simulate(dt);
                }
            }

            particleManager.SetSimulationSpeed(newBulletTime);

            // The same scaled deltaTime feeds the timer, hurdles, runners and camera, so all slow
            // together during a trial.
            raceTimer.CustomDeltaTime = deltaTime;

            foreach (Hurdle hurdle in hurdles) {
                hurdle.UpdateHurdle(deltaTime);
            }

            foreach (Runner runner in runners) {
                runner.UpdateRunner(deltaTime, hurdles, newBulletTime);
            }

            bool trialsRemaining = trialCountBehaviour.GetTrialsLeft() > 0;
            Vector3 camPos = trackCamera.transform.position;

            // Once a hurdle is 12 units behind the camera, its whole set moves to currentHurdlePos
            // and is reset while a trial is active or trials remain; otherwise the set is hidden
            // and ignored, so no new hurdles appear before the finish.
            for (int i = 0; i < hurdles.Count; i++) {
                Hurdle hurdle = hurdles[i];

                if (hurdle.transform.position.x < camPos.x - 12f) { // Out of camera view
                    bool spawnedSet = false;

                    foreach (Hurdle subHurdle in hurdle.HurdleSet) {
                        if (raceState == RaceState.InTrial || trialsRemaining) {
                            Vector3 targetPos = subHurdle.transform.position;
                            targetPos.x = currentHurdlePos;
                            subHurdle.transform.position = targetPos;
                            subHurdle.ResetHurdle();

                            spawnedSet = true;
                        } else {
                            subHurdle.gameObject.SetActive(false);
                            subHurdle.Ignore = true;
                        }
                    }

                    if (spawnedSet)
                        currentHurdlePos += hurdleSpacing;

                    i += 4; // Next hurdle set in original list
                }
            }

            if (raceState == RaceState.Finishing) {
                Vector3 finishPos = finishLine.position;

                // The timer stops when the player, runners[0], passes the finish X; other runners
                // do not affect it.
                if (raceTimer.enabled) {
                    if (runners[0].transform.position.x > finishPos.x) {
                        raceTimer.StopTimer();
                    }
                }

                int stoppedRunners = 0;
                foreach (Runner runner in runners) {
                    if (runner.State == Runner.RunnerState.Stopped) {
                        stoppedRunners++;
                    }
                }

                // When all four runners have stopped, the winner gets the Winner flag and faces
                // the camera while the others play Loser and look at the winner; switching to
                // Finished makes this run once.
                if (stoppedRunners >= runners.Count) {
                    if (Winner == null) {
                        Debug.LogError("Race winner should be decided by now!");
                    } else {
                        Winner.Animator.SetBool("Winner", true);
                        Winner.SetWinningExpression(trackCamera.transform);

                        foreach (Runner runner in runners) {
                            if (runner == Winner)
                                continue;

                            runner.Animator.SetBool("Loser", true);
                            runner.LookAtWinner(Winner.transform);
                        }
                    }

                    raceState = RaceState.Finished;

                    if (endingCheers != null)
                        SoundEngine.Instance.Play(endingCheers, 0.5f);
                }
            } else if (raceState == RaceState.Finished) {
                // The winner keeps turning at 90 degrees per second of scaled time, and clearing
                // levelAnimPlaying releases the ending coroutine's wait.
                if (Winner != null)
                    Winner.transform.Rotate(0f, 90f * deltaTime, 0f);

                levelAnimPlaying = false;
            }

            Debug.DrawLine(new Vector3(currentHurdlePos, 0f, -5f), new Vector3(currentHurdlePos, 0f, 5f), Color.cyan);

            UpdateCamera(deltaTime);

            if (petSpawner.activeSelf) {
                petSpawner.transform.LookAt(playerAvatar.transform, Vector3.up);
                Vector3 angles = petSpawner.transform.eulerAngles;
                angles.x = angles.z = 0f;
                petSpawner.transform.eulerAngles = angles;
            }
        }

        /// <summary>
        /// Runs after Update has moved the camera, so the track lines follow the camera's final X
        /// for the frame.
        /// </summary>
        private void LateUpdate() {
            Vector3 trackLinePos = trackLines.position;
            trackLinePos.x = trackCamera.transform.position.x;
            trackLines.position = trackLinePos;
        }

        private void UpdateCamera(float dt) {
            if (endingAnimPlaying) {
                return;
            }

            Transform trackCameraT = trackCamera.transform;

            Vector3 cameraPos = trackCameraT.position;
            Vector3 playerPos = playerAvatar.transform.position;

            // While Waiting the camera leads the player by half the offset, and after
            // PrepareFinishLine quarters cameraOffset it leads by less; feeding SmoothDamp the
            // scaled dt slows the camera in bullet time too.
            float cameraOffsetZ = (raceState == RaceState.Waiting) ? cameraOffset * 0.5f : cameraOffset;
            cameraPos.x = Mathf.SmoothDamp(cameraPos.x, playerPos.x + cameraOffsetZ, ref cameraVelocity,
                cameraTrackingSmooth, 10000f, dt);
            trackCameraT.position = cameraPos;
        }

        public enum RaceState { Waiting, Running, InTrial, Finishing, Finished }
    }
}
