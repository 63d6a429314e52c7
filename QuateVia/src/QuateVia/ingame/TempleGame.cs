/*
 * Builds a grid of tiles at start, and for each trial shuffles the tiles, puts one pooled symbol
 * object on each of the first tiles for the trial's items, marks only those tiles usable and
 * staggers every tile's animation while the base class's trial flow waits on trialAnimPlaying.
 * Update keeps each symbol at its tile's height and turned to the main camera. Answer animations
 * share state with the trial's end: the correct-answer routine holds answerAnimPlaying, which
 * HideTrialItemsAfterDelay waits on, and the wrong-answer routine holds trialAnimPlaying for a
 * fixed time. ResetTrialObjects frees the tiles and returns the symbols to the pool for the next
 * trial.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// The temple: a floor of stone tiles on which each trial raises the tiles that carry the
    /// trial's symbols, while a banner shows the hint (the adaptation's text naming the target).
    /// A right symbol brings down the ladder; a wrong one sinks its tile in a puff of smoke.
    /// </summary>
    public class TempleGame : BaseTrialGame
    {
        [Header("TempleGame")]
        public GameObject smokePuffPrefab;
        public AudioClip smokePuffSound;
        [SerializeField] private TempleTile tilePrefab;
        [SerializeField] private TempleTrialObject symbolPrefab;
        [SerializeField] private Transform floorHolder;
        /// <summary>
        /// With the defaults the floor has 4 × 3 = 12 tiles, which is also the most symbols a trial
        /// can show.
        /// </summary>
        [SerializeField] private int floorColumns = 4;
        [SerializeField] private int floorRows = 3;
        [SerializeField] private float tileSpacing = 1.5f;
        [Tooltip("Seconds between the tiles starting to move, so the floor moves in a wave.")]
        [SerializeField] private float tileDelayStep = 0.05f;
        [SerializeField] private TempleGameLadder ladder;
        [SerializeField] private TempleGameTheme theme;
        [SerializeField] private MeshRenderer[] wallRenderers = new MeshRenderer[0];
        [SerializeField] private GameObject banner;
        [SerializeField] private TMP_Text bannerText;

        /// <summary>
        /// Every tile BuildFloor made, in row-major order; that order sets each tile's place in the
        /// animation wave.
        /// </summary>
        private readonly List<TempleTile> tiles = new List<TempleTile>();
        /// <summary>
        /// Every symbol ever instantiated; the running trial's symbols stay in it and are also
        /// listed in trialSymbols.
        /// </summary>
        private readonly List<TempleTrialObject> symbolPool = new List<TempleTrialObject>();
        private readonly List<TempleTrialObject> trialSymbols = new List<TempleTrialObject>();
        /// <summary>
        /// True from the ladder's drop until it is reeled up; HideTrialItemsAfterDelay waits on it.
        /// </summary>
        private bool answerAnimPlaying;

        /// <summary>The symbols of the running trial.</summary>
        public List<TempleTrialObject> TrialSymbols
        {
            get { return trialSymbols; }
        }

        protected internal override IList<BaseTrialObject> ActiveTrialObjects
        {
            // Builds a new list on each call, so changing the result does not change trialSymbols.
            get { return trialSymbols.ConvertAll(symbol => (BaseTrialObject)symbol); }
        }

        public override GameLevel GetLevelForTesting()
        {
            // A level of five trials drawn from five words, for running the game without the level
            // selector.
            GameLevel level = new GameLevel("TempleGame");
            level.settings.adaptationSettings.trialCount = 5;
            foreach (string symbol in new[] { "aurinko", "kuu", "tähti", "pilvi", "puu" })
            {
                level.AddContentRawData(symbol);
            }
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Start()
        {
            base.Start();
            // The theme is loaded before the floor is built, because BuildFloor applies it to each
            // new tile.
            LoadTheme();
            BuildFloor();
            // The banner stays hidden until the first trial gives it a hint.
            SetBannerVisible(false);
            PlayLevelInstructionsAndStartTrial();
        }

        protected override void Update()
        {
            base.Update();
            // Tiles are updated every frame, before the symbols read their heights below.
            foreach (TempleTile tile in tiles)
            {
                tile.UpdateTile();
            }
            Camera cam = Camera.main;
            foreach (TempleTrialObject symbol in trialSymbols)
            {
                if (symbol.Tile != null)
                {
                    // The symbol rides on its tile, also when a wrong answer sinks it.
                    Vector3 pos = symbol.transform.position;
                    pos.y = symbol.Tile.transform.position.y;
                    symbol.transform.position = pos;
                }
                // Camera.main can be null, in which case the symbols keep their rotation.
                if (cam != null)
                {
                    symbol.UpdateBillboard(cam.transform);
                }
            }
        }

        /// <summary>
        /// Places the trial's symbols on free tiles, raises those tiles (the rest sink) and shows
        /// the hint on the banner.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            List<TrialItem> items = activeTrial.Items;
            // Shuffles a copy of the tile list (Fisher–Yates), so the symbols land on different
            // tiles in each trial while the tiles list keeps its order.
            List<TempleTile> freeTiles = new List<TempleTile>(tiles);
            for (int i = freeTiles.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                TempleTile tmp = freeTiles[i];
                freeTiles[i] = freeTiles[j];
                freeTiles[j] = tmp;
            }

            trialSymbols.Clear();
            // The loop stops at whichever runs out first: the items or the tiles.
            for (int i = 0; i < items.Count && i < freeTiles.Count; i++)
            {
                TrialItem item = items[i];
                TempleTile tile = freeTiles[i];
                TempleTrialObject symbol = GetSymbolObject();
                Sprite sprite = string.IsNullOrEmpty(item.Image) ? null : ResourceList.Instance.GetSprite(item.Image);
                symbol.Item = item;
                symbol.SetSymbol(sprite, this);
                symbol.Tile = tile;
                tile.Item = symbol;
                // Without a picture the symbol's word stands on the tile instead.
                symbol.TextEnabled = sprite == null;
                if (symbol.text != null)
                {
                    symbol.text.text = item.RichText;
                }
                symbol.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                // Each symbol's click goes to itemBehaviour.ItemClicked.
                symbol.AddClickHandler(new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked));
                trialSymbols.Add(symbol);
            }

            foreach (TempleTile tile in tiles)
            {
                // Only tiles that got a symbol in this trial are usable; ResetTrialObjects has
                // cleared every Item of the last trial.
                tile.Usable = tile.Item != null;
            }

            TrialItem target = activeTrial.firstTarget;
            TempleGameAdaptation templeAdaptation = adaptation as TempleGameAdaptation;
            // No target gives an empty banner; a TempleGameAdaptation builds the hint from the
            // target and the distractors; any other adaptation shows the target's own text.
            string hint = target == null ? string.Empty
                : templeAdaptation != null ? templeAdaptation.GetCurrentHintText(target, activeTrial.GetDistractors())
                : target.RichText;
            if (bannerText != null)
            {
                bannerText.text = hint;
            }
            SetBannerVisible(true);

            // The floor's animation runs alongside the trial's spoken instruction, which starts
            // half a second in.
            StartCoroutine(RaiseFloorRoutine());
            PlayTrialInstruction(0.5f);
            return items;
        }

        private IEnumerator RaiseFloorRoutine()
        {
            // The base class's trial flow waits while trialAnimPlaying is true, so the floor rises
            // before the items can be answered.
            trialBehaviour.trialAnimPlaying = true;
            yield return StartCoroutine(AnimateFloorTiles(0f));
            trialBehaviour.trialAnimPlaying = false;
        }

        /// <summary>
        /// Moves every tile to its height (raised under a symbol, sunk elsewhere), one after
        /// another from the delay on, and waits until the raised ones are in place.
        /// </summary>
        public IEnumerator AnimateFloorTiles(float delay)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                TempleTile tile = tiles[i];
                // Tiles without a symbol are made unusable here as well.
                if (tile.Item == null && tile.Usable)
                {
                    tile.Usable = false;
                }
                // Each tile starts tileDelayStep later than the one before; with 12 tiles and the
                // default 0.05 the last starts 0.55 s after the delay.
                tile.AnimationDelay = delay + i * tileDelayStep;
            }
            // A time limit, so the loop cannot wait forever on a tile that never settles: delay 0
            // with 12 tiles gives 0 + 12 × 0.05 + 6 = 6.6 seconds.
            float timeLeft = delay + tiles.Count * tileDelayStep + 6f;
            while (timeLeft > 0f && !FloorSettled())
            {
                timeLeft -= Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>Whether every raised tile has reached its height (sunk tiles may still be sinking).</summary>
        private bool FloorSettled()
        {
            foreach (TempleTile tile in tiles)
            {
                // Within 0.02 units of TargetY counts as in place; unusable tiles are not checked.
                if (tile.Usable && Mathf.Abs(tile.transform.position.y - tile.TargetY) > 0.02f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A right symbol: the ladder comes down on its tile, and the trial waits for it.</summary>
        public void PlayCorrectAnswerAnim(TempleTrialObject trialObject, Vector3 position)
        {
            StartCoroutine(CorrectAnswerRoutine(position));
        }

        private IEnumerator CorrectAnswerRoutine(Vector3 position)
        {
            answerAnimPlaying = true;
            if (ladder != null)
            {
                // The ladder drops at a random turn around the vertical.
                ladder.DropLadderAt(position, Random.Range(0f, 360f));
                float timeOut = 4f;
                // Waits for the ladder at most 4 seconds, then 0.5 s more before reeling it up.
                while (ladder.Animating && timeOut > 0f)
                {
                    timeOut -= Time.deltaTime;
                    yield return null;
                }
                yield return new WaitForSeconds(0.5f);
                ladder.ReelLadderUp();
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }
            // The flag drops once the reel-up is started, not when it is done.
            answerAnimPlaying = false;
        }

        /// <summary>A wrong symbol: its tile sinks in a puff of smoke, and the items wait for it.</summary>
        public void PlayWrongAnswerAnim(TempleTrialObject trialObject, Vector3 position, TempleTile tile)
        {
            if (tile != null)
            {
                // Making the tile unusable takes it out of FloorSettled's check.
                tile.Usable = false;
            }
            if (smokePuffPrefab != null)
            {
                GameObject puff = Instantiate(smokePuffPrefab, position, smokePuffPrefab.transform.rotation);
                // The puff is destroyed 1.5 s after it appears.
                Destroy(puff, 1.5f);
            }
            if (smokePuffSound != null)
            {
                // A random factor between 0.9 and 1.1 keeps repeated wrong answers from sounding
                // the same.
                SoundEngine.Instance.Play(smokePuffSound, 1f, Random.Range(0.9f, 1.1f));
            }
            StartCoroutine(WrongAnswerRoutine());
        }

        private IEnumerator WrongAnswerRoutine()
        {
            // Holds the trial flow for 1.25 s while the tile sinks.
            trialBehaviour.trialAnimPlaying = true;
            yield return new WaitForSeconds(1.25f);
            trialBehaviour.trialAnimPlaying = false;
        }

        public void SetBannerVisible(bool visible)
        {
            // The whole banner is toggled when set; otherwise just the text's object is.
            if (banner != null)
            {
                banner.SetActive(visible);
            }
            else if (bannerText != null)
            {
                bannerText.gameObject.SetActive(visible);
            }
        }

        /// <summary>The trial's end waits for the ladder before the symbols go.</summary>
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            // Waits for answerAnimPlaying to go false before the base class's own delay starts, so
            // the symbols are not hidden while the ladder is still dropping.
            while (answerAnimPlaying)
            {
                yield return null;
            }
            yield return StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, delay));
        }

        protected override void ResetTrialObjects()
        {
            foreach (TempleTrialObject symbol in trialSymbols)
            {
                // The tile is freed before the symbol is reset, so the next GenerateTrial finds it
                // empty.
                if (symbol.Tile != null)
                {
                    symbol.Tile.Item = null;
                }
                symbol.ResetTrialObject();
            }
            // The list is cleared before the base reset.
            trialSymbols.Clear();
            base.ResetTrialObjects();
        }

        private TempleTrialObject GetSymbolObject()
        {
            foreach (TempleTrialObject pooled in symbolPool)
            {
                // A pooled symbol is reused only when deactivated and not already taken in this
                // trial.
                if (pooled != null && pooled.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED && !trialSymbols.Contains(pooled))
                {
                    return pooled;
                }
            }
            Transform holder = floorHolder != null ? floorHolder : transform;
            TempleTrialObject symbol = Instantiate(symbolPrefab, holder);
            // Awake runs once before the symbol waits in the pool, so it is set up when used.
            symbol.gameObject.SetActive(true);
            symbol.ResetTrialObject();
            symbolPool.Add(symbol);
            return symbol;
        }

        private void LoadTheme()
        {
            // A theme named by the level, when found under Resources, replaces the theme set in
            // the inspector; a missing one leaves that theme in place.
            string themeName = currentLevel != null ? currentLevel.settings.theme : null;
            if (!string.IsNullOrEmpty(themeName))
            {
                TempleGameTheme levelTheme = Resources.Load<TempleGameTheme>("TempleGame/Themes/" + themeName);
                if (levelTheme != null)
                {
                    theme = levelTheme;
                }
            }
            if (theme != null)
            {
                theme.ApplyWallTheme(wallRenderers);
            }
        }

        /// <summary>Lays the floor's tiles in a grid around the holder, all sunk until a trial raises them.</summary>
        private void BuildFloor()
        {
            Transform holder = floorHolder != null ? floorHolder : transform;
            for (int row = 0; row < floorRows; row++)
            {
                for (int column = 0; column < floorColumns; column++)
                {
                    // Centres the grid on the holder: with 4 columns and spacing 1.5 the columns
                    // sit at x = −2.25, −0.75, 0.75 and 2.25, and 3 rows at z = −1.5, 0 and 1.5.
                    Vector3 pos = holder.position + new Vector3((column - (floorColumns - 1) * 0.5f) * tileSpacing, 0f,
                        (row - (floorRows - 1) * 0.5f) * tileSpacing);
                    TempleTile tile = Instantiate(tilePrefab, pos, Quaternion.identity, holder);
                    tile.gameObject.SetActive(true);
                    // The tile's height is the holder's height.
                    tile.TileHeight = pos.y;
                    tile.Usable = false;
                    if (theme != null)
                    {
                        theme.ApplyTheme(tile);
                    }
                    tiles.Add(tile);
                }
            }
        }
    }
}
