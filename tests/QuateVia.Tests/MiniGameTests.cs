using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.hurdling;
using QuateVia.ingame.segmentation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace QuateVia.Tests
{
    /// <summary>
    /// The mini-games played through the game's own code: each level is started as the level
    /// selector starts one (GameHandler.StartLevel with a level of the levels file, the module's
    /// scene loaded through Ekapeli), answered through the calls a click makes (one wrong answer,
    /// the rest right) until the game goes back to the level selector, and its result is checked
    /// in the player's data.
    /// </summary>
    public class MiniGameTests : IDisposable
    {
        private const float FRAME_TIME = 0.05f;

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaMiniGameTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<string> errors = new List<string>();
        private readonly Player player;
        private readonly float frameTime;
        private Type sceneModuleType;
        private Action<BaseTrialGame> sceneSetup;

        public MiniGameTests()
        {
            EngineLoop.Reset();
            frameTime = EngineLoop.FrameTime;
            EngineLoop.FrameTime = FRAME_TIME;
            UnityEngine.Random.InitState(12345);
            Application.persistentDataPath = dataPath;
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli);
            DataStorage.CreateInstance(LaunchConfig.Instance);
            GameSettings.LoadSettings(GameID.Ekapeli);
            GameLevels.CreateInstance();
            GameLogger.CreateInstance();
            Ekapeli.CreateInstance();
            Application.logMessageReceived += OnLog;

            // The build's scenes, and the loading canvas that Ekapeli shows between them (its
            // prefab holds a FullScreenLoadAnim).
            SceneManager.buildScenes.Clear();
            SceneManager.buildScenes.AddRange(Enum.GetNames(typeof(SceneName)));
            GameObject loading = new GameObject("WaitAnimationCanvas");
            Object.DontDestroyOnLoad(loading);
            SetField(Ekapeli.EkapeliInstance, "_loadingDialogObj", loading);
            SetField(Ekapeli.EkapeliInstance, "loadingDialogAnim", loading.AddComponent<FullScreenLoadAnim>());

            player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Minipeli";
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
            SceneManager.sceneBuilder = BuildScene;
            EngineLoop.RunFrames(1);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            PlayerHandler.ExitPlayer();
            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearLoadedPlayerCache();
            EngineLoop.Reset();
            EngineLoop.FrameTime = frameTime;
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
        }

        // ---- Starting a level, as the level selector does ----

        /// <summary>
        /// Starts the level (a copy of the levels file's level, changed by adjust) in its
        /// mini-game's scene; setup does the scene's part for the module before it wakes.
        /// </summary>
        private T StartLevel<T>(string levelName, Action<GameLevel> adjust = null, Action<T> setup = null) where T : BaseTrialGame
        {
            GameLevel level = GameLevels.Instance.GetLevel(levelName).DeepCopy();
            if (adjust != null) adjust(level);
            sceneModuleType = typeof(T);
            sceneSetup = module => { if (setup != null) setup((T)module); };
            Assert.True(GameHandler.Instance.StartLevel(level), "GameHandler starts " + levelName);
            T game = null;
            RunUntil(() => (game = Object.FindObjectOfType<T>()) != null, 100, "the module of " + levelName + " is loaded");
            return game;
        }

        /// <summary>The scene of a mini-game: its module, the objects its scene holds filled with blank placeholders.</summary>
        private void BuildScene(string sceneName)
        {
            if (sceneModuleType == null || sceneName != sceneModuleType.Name) return;
            GameObject moduleObject = new GameObject(sceneName);
            moduleObject.SetActive(false);
            BaseTrialGame module = (BaseTrialGame)moduleObject.AddComponent(sceneModuleType);
            FillSceneFields(module, moduleObject.transform, 0);
            sceneSetup(module);
            moduleObject.SetActive(true);
        }

        /// <summary>Runs frames until the condition holds, failing after maxFrames.</summary>
        private static void RunUntil(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) EngineLoop.RunFrames(1);
            Assert.True(condition(), "timed out waiting until " + what);
        }

        /// <summary>Plays the level: each frame the answer step runs while the module can be answered, until the module is gone.</summary>
        private static void PlayUntilLevelEnds(BaseTrialGame game, Action answer, int maxFrames)
        {
            RunUntil(() =>
            {
                if (game != null && game.IsInteractable()) answer();
                return game == null;
            }, maxFrames, game.GetType().Name + " ends its level and the level selector starts");
        }

        private void AssertLevelSaved(int tries, int passes)
        {
            Assert.Equal(tries, player.playedLevels.GetTimesTriedAllLevels());
            Assert.Equal(passes, player.playedLevels.GetTimesPassed());
            Assert.Null(GameHandler.Instance.CurrentLevel);
        }

        private static void Click(GameObject target)
        {
            target.GetComponent<EventDispatcher>().NotifyMouseClicked();
        }

        /// <summary>The active item object of the running trial showing a target (or a distractor).</summary>
        private static BaseTrialObject ItemObject(BaseTrialGame game, bool target)
        {
            return game.trialItemFactory.activeTrialObjects.FirstOrDefault(o => o != null && o.Item != null
                && o.Item.isTarget == target && o.Item.canClick && o.ItemState == BaseTrialObject.TrialItemState.ACTIVE);
        }

        // ---- The games ----

        [Fact]
        public void LetterSoundTestLevelIsPlayedToItsEnd()
        {
            LetterSoundTest game = StartLevel<LetterSoundTest>("Testing:LetterSoundTest");
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                BaseTrialObject item = ItemObject(game, wrongGiven);
                if (item == null) return;
                Click(item.gameObject);
                wrongGiven = true;
            }, 2000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongTrials);
            Assert.True(game.adaptation.correctTrials >= 3);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void BubbleGameLevelIsPlayedToItsEnd()
        {
            BubbleGame game = StartLevel<BubbleGame>("Testing:BubbleGame",
                level => level.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.bubblingDuration, 3f),
                module =>
                {
                    GetField<GameObject>(module, "collectedBubble").AddComponent<Rigidbody2D>();
                    SetField(module, "bubbleSpawnAreaMin", new Vector2(-1f, -5f));
                    SetField(module, "bubbleSpawnAreaMax", new Vector2(1f, -4f));
                    SetField(module, "topMargin", 5f);
                });
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                foreach (BubbleTrialObject bubble in Object.FindObjectsOfType<BubbleTrialObject>())
                {
                    if (bubble.Item == null || bubble.ItemState != BaseTrialObject.TrialItemState.ACTIVE || !bubble.gameObject.IsClickable()) continue;
                    if (bubble.Item.isTarget || !wrongGiven)
                    {
                        wrongGiven |= !bubble.Item.isTarget;
                        Click(bubble.gameObject);
                    }
                }
            }, 4000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.itemMistakes.Values.Sum());
            // The right answers paid the level's coin reward.
            Assert.True(player.progress.CoinCount > 0);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void HurdlingGameLevelIsPlayedToItsEnd()
        {
            HurdlingGame game = StartLevel<HurdlingGame>("Testing:HurdlingGame", null, module =>
            {
                GameObject avatar = RunnerObject("PlayerAvatar", module.transform);
                avatar.AddComponent<PlayerAvatar>();
                GameObject opponent = RunnerObject("Opponent", module.transform);
                opponent.AddComponent<NPCAvatarSettings>();
                SetField(module, "opponentPrefab", opponent);
                GameObject templates = new GameObject("Templates");
                templates.SetActive(false);
                GameObject hurdle = new GameObject("Hurdle");
                hurdle.transform.SetParent(templates.transform, false);
                hurdle.AddComponent<Hurdle>();
                SetField(module, "hurdlePrefab", hurdle);
                // The scene spaces the hurdles so that a trial can be shown before each one.
                SetField(module, "hurdleSpacing", 12f);
            });
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                BaseTrialObject item = ItemObject(game, wrongGiven);
                if (item == null) return;
                Click(item.gameObject);
                wrongGiven = true;
            }, 6000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.wrongTrialsInLevel);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void SegmentationTaskLevelIsPlayedToItsEnd()
        {
            // A right segmentation is only shown (and the level goes on) with the correct-answer
            // feedback, which the game's own test level has too.
            SegmentationTask game = StartLevel<SegmentationTask>("Testing:SegmentationTask", BaseTrialGame.ApplyFeedbackTestSettings, module =>
            {
                Camera guiCamera = new GameObject("GUI Camera").AddComponent<Camera>();
                guiCamera.orthographic = true;
                guiCamera.transform.position = new Vector3(0f, 0f, -10f);
                module.trialText.rectTransform.sizeDelta = new Vector2(4000f, 400f);
                module.pinContainer = new GameObject("Pins").AddComponent<RectTransform>();
                module.pinContainer.SetParent(module.transform, false);
                module.pinContainer.gameObject.AddComponent<GridLayoutGroup>();
                module.pinContainer.gameObject.AddComponent<ContentSizeFitter>();
                module.wordClickListener.segmentationModule = module;
                module.applyButton.onClick.AddListener(module.ApplyPins);
                Button continueButton = GetField<Button>(module, "continueFinishingButton");
                continueButton.onClick.AddListener(module.ContinueFinishingTrial);
                continueButton.gameObject.SetActive(false);
                GameObject pinHolder = new GameObject("PinTemplates");
                pinHolder.SetActive(false);
                module.pinPrefab = new GameObject("Pin").AddComponent<Pin>();
                module.pinPrefab.transform.SetParent(pinHolder.transform, false);
            });
            Button continueButton = GetField<Button>(game, "continueFinishingButton");
            bool wrongGiven = false;
            RunUntil(() =>
            {
                if (game == null) return true;
                if (continueButton.gameObject.activeInHierarchy && continueButton.interactable)
                {
                    continueButton.OnPointerClick(new PointerEventData(null));
                }
                else if (game.IsInteractable() && game.AllowAdjustPins)
                {
                    if (!wrongGiven && PlaceWrongPin(game)) wrongGiven = true;
                    else if (game.applyButton.interactable) game.applyButton.OnPointerClick(new PointerEventData(null));
                    else PlaceRightPin(game);
                }
                return false;
            }, 3000, "the segmentation level ends");

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongTrials);
            // A segmentation level allows no mistakes, so the wrong sentence fails it.
            Assert.Equal(LevelPassType.MaxMistakes, game.levelSettings.passSettings.levelPassType);
            Assert.Equal(0, game.levelSettings.passSettings.levelPassParameter);
            AssertLevelSaved(1, 0);
        }

        [Fact]
        public void StoryGameLevelIsPlayedToItsEnd()
        {
            StoryGame game = StartLevel<StoryGame>("Testing:StoryGame", null, module =>
            {
                GameObject templates = new GameObject("Templates");
                templates.SetActive(false);
                module.textPrefab = new GameObject("StoryText");
                module.textPrefab.transform.SetParent(templates.transform, false);
                module.textPrefab.AddComponent<TextMeshProUGUI>();
                module.textPrefab.AddComponent<LayoutElement>();
                module.itemTextPanel.gameObject.AddComponent<HorizontalLayoutGroup>();
                module.itemTextPanel.gameObject.AddComponent<Image>();
                module.StoryReplayButton.AddComponent<Button>();
                module.skipButton.SetActive(false);
                SetField(module, "wordColors", new[] { Color.red, Color.blue });
                GameObject holder = new GameObject("uGUI Holder");
                new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(holder.transform, false);
            });
            int trials = 0;
            PlayUntilLevelEnds(game, () =>
            {
                // The skip button appears once the sentence has been read; pressing it goes on.
                if (game.skipButton.activeSelf)
                {
                    trials++;
                    game.skipButton.SetActive(false);
                    game.SendMessage("SkipTrial");
                }
            }, 3000);

            Assert.Equal(2, trials);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void TempleGameLevelIsPlayedToItsEnd()
        {
            // The temple's tiles and symbols are made by the game itself when its scene holds none.
            TempleGame game = StartLevel<TempleGame>("Testing:TempleGame", level => level.settings.adaptationSettings.trialCount = 5,
                module =>
                {
                    RemovePlaceholder(module, "tilePrefab");
                    RemovePlaceholder(module, "symbolPrefab");
                });
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                TempleTrialObject symbol = game.TrialSymbols.FirstOrDefault(s => s.Item.isTarget == wrongGiven
                    && s.ItemState == BaseTrialObject.TrialItemState.ACTIVE);
                if (symbol == null) return;
                GameObject clickable = symbol.GetComponentsInChildren<EventDispatcher>().First(d => d.gameObject.IsClickable()).gameObject;
                Click(clickable);
                wrongGiven = true;
            }, 6000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.wrongTrialsInLevel);
            Assert.Equal(4, game.correctTrialsInLevel);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void WordFormingLevelIsPlayedToItsEnd()
        {
            // The game makes plain answer slots when its scene holds no slot prefab.
            BaseWritingGame game = StartLevel<BaseWritingGame>("Testing:WordForming", null, module => RemovePlaceholder(module, "slotPrefab"));
            bool wrongGiven = false;
            PlayUntilLevelEnds(game, () =>
            {
                if (!game.AllowInteraction) return;
                int slot = game.GetFreeAnswerSlot();
                if (slot < 0)
                {
                    game.applyButton.OnPointerClick(new PointerEventData(null));
                    wrongGiven = true;
                    return;
                }
                // The first word is formed back to front, every other one in order.
                string[] pieces = game.activeTrial.firstTarget.name.Split('-');
                string piece = wrongGiven ? pieces[slot] : pieces[pieces.Length - 1 - slot];
                WordFormingItem block = game.trialItemFactory.activeTrialObjects.Cast<WordFormingItem>()
                    .First(b => string.Equals(b.Item.RichText, piece, StringComparison.OrdinalIgnoreCase) && !game.answer.Contains(b));
                EventDispatcher dispatcher = block.GetComponent<EventDispatcher>();
                dispatcher.OnMouseDown();
                dispatcher.OnMouseUp();
            }, 3000);

            Assert.True(wrongGiven);
            Assert.Equal(1, game.adaptation.wrongAnswers);
            Assert.True(game.adaptation.correctAnswers >= 3);
            AssertLevelSaved(1, 1);
        }

        [Fact]
        public void LevelWithoutTrialContentIsReportedAndLeft()
        {
            LetterSoundTest game = StartLevel<LetterSoundTest>("Testing:LetterSoundTest", level => level.contentRawData.Clear());
            RunUntil(() => game == null, 200, "the empty level is left for the level selector");

            Assert.Contains(errors, e => e.Contains("has no trial content"));
            AssertLevelSaved(0, 0);
        }

        // ---- Segmentation: pins placed through the word click listener ----

        /// <summary>A pin in the first space of the sentence that has none.</summary>
        private static bool PlaceRightPin(SegmentationTask game)
        {
            string text = game.trialText.text;
            List<int> pinned = game.usedPinsContainer.GetComponentsInChildren<Pin>().Select(p => p.pinIndex).ToList();
            for (int j = 1; j < text.Length - 1; j++)
            {
                if (text[j] != ' ' || pinned.Contains(j)) continue;
                ClickText(game, j - 1, j + 1);
                return true;
            }
            return false;
        }

        /// <summary>A pin between the second and the third letter of the sentence (inside its first word).</summary>
        private static bool PlaceWrongPin(SegmentationTask game)
        {
            int pinsBefore = game.usedPinsContainer.childCount;
            ClickText(game, 1, 2);
            return game.usedPinsContainer.childCount > pinsBefore;
        }

        /// <summary>A click on the sentence between the middles of two of its characters, through the word click listener.</summary>
        private static void ClickText(SegmentationTask game, int left, int right)
        {
            TMP_TextInfo info = game.trialText.textInfo;
            TMP_LineInfo line = info.lineInfo.First(l => l.firstCharacterIndex <= left && l.lastCharacterIndex >= right);
            Transform t = game.trialText.transform;
            float x1 = (t.TransformPoint(info.characterInfo[left].vertex_BL.position).x + t.TransformPoint(info.characterInfo[left].vertex_BR.position).x) * 0.5f;
            float x2 = (t.TransformPoint(info.characterInfo[right].vertex_BL.position).x + t.TransformPoint(info.characterInfo[right].vertex_BR.position).x) * 0.5f;
            float y = (t.TransformPoint(line.lineExtents.min).y + t.TransformPoint(line.lineExtents.max).y) * 0.5f;
            Vector3 screen = Game.GetGUICamera().WorldToScreenPoint(new Vector3((x1 + x2) * 0.5f, y, 0f));
            game.wordClickListener.OnPointerClick(new PointerEventData(null) { position = screen });
        }

        // ---- The scene's part ----

        /// <summary>A runner as the race's prefabs hold it: its animator, shadow, face, sound and landing dust.</summary>
        private static GameObject RunnerObject(string name, Transform parent)
        {
            GameObject runnerObject = new GameObject(name);
            runnerObject.transform.SetParent(parent, false);
            new GameObject("Model").AddComponent<Animator>().transform.SetParent(runnerObject.transform, false);
            new GameObject("Shadow").transform.SetParent(runnerObject.transform, false);
            runnerObject.AddComponent<TestExpressions>();
            runnerObject.AddComponent<AudioSource>();
            Runner runner = runnerObject.AddComponent<Runner>();
            FillSceneFields(runner, runnerObject.transform, 0);
            GetField<GameObject>(runner, "landingParticlesPrefab").AddComponent<ParticleSystem>();
            return runnerObject;
        }

        /// <summary>A face that keeps the expression it is given.</summary>
        private class TestExpressions : BaseAvatarExpressions
        {
            public string Expression;

            public override void SetCurrentExpression(string expressionName, float holdForSeconds)
            {
                Expression = expressionName;
            }

            public override void SetCurrentExpression(string expressionName)
            {
                Expression = expressionName;
            }
        }

        /// <summary>Takes a placeholder out of the scene, for a part that the game makes itself when the scene has none.</summary>
        private static void RemovePlaceholder(object target, string name)
        {
            Component placeholder = GetField<Component>(target, name);
            Object.DestroyImmediate(placeholder.gameObject);
            SetField(target, name, null);
        }

        private static void SetField(object target, string name, object value)
        {
            FieldOf(target.GetType(), name).SetValue(target, value);
        }

        private static T GetField<T>(object target, string name)
        {
            return (T)FieldOf(target.GetType(), name).GetValue(target);
        }

        private static FieldInfo FieldOf(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            throw new ArgumentException(type.Name + " has no field " + name);
        }

        /// <summary>
        /// Fills the object's serialized fields that the scene leaves empty (those of the mini-game's
        /// own class, not BaseTrialGame's parts) with blank placeholders: objects under the holder
        /// with the asked component, fresh assets, one-element arrays and filled serializable classes.
        /// </summary>
        private static void FillSceneFields(object target, Transform holder, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(BaseTrialGame) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))) continue;
                    object value = field.GetValue(target);
                    bool empty = value == null || (value is Object unityObject && !unityObject) || (value is Array array && array.Length == 0);
                    if (!empty) continue;
                    object placeholder = Placeholder(field.FieldType, field.Name, holder, depth);
                    if (placeholder != null) field.SetValue(target, placeholder);
                }
            }
        }

        private static object Placeholder(Type type, string name, Transform holder, int depth)
        {
            if (type == typeof(Material)) return new Material((Shader)null);
            if (type == typeof(TMP_Text)) type = typeof(TextMeshProUGUI);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || typeof(GameModule).IsAssignableFrom(type)) return null;
                GameObject go = new GameObject(name);
                if (typeof(RectTransform).IsAssignableFrom(type) || typeof(Graphic).IsAssignableFrom(type) || type.Namespace == "TMPro") go.AddComponent<RectTransform>();
                go.transform.SetParent(holder, false);
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.GetComponent(type) ?? go.transform;
                Component component = go.AddComponent(type);
                // The placeholder's own scene objects (a timer's text, a countdown's label).
                if (depth < 2 && type.Assembly == typeof(BaseTrialGame).Assembly) FillSceneFields(component, go.transform, depth + 1);
                return component;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
            if (type.IsArray)
            {
                object element = Placeholder(type.GetElementType(), name, holder, depth);
                if (element == null) return null;
                Array array = Array.CreateInstance(type.GetElementType(), 1);
                array.SetValue(element, 0);
                return array;
            }
            if (type.IsValueType || type == typeof(string) || depth > 2 || type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.Namespace == "UnityEngine" || type.IsDefined(typeof(SerializableAttribute), false))
            {
                object instance = Activator.CreateInstance(type, true);
                if (!(instance is Object) && type.Namespace != "UnityEngine") FillSceneFields(instance, holder, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
