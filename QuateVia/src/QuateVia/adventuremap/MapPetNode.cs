/*
 * Runs a map node that holds a pet surprise box. Clicking it shows a quest-style text, and when
 * that conversation ends the box animates open, plays its effects and gives the player a pet they
 * don't own yet, chosen with weighting by price. Awake registers the node with PetState and caches
 * the child animator, and Start then matches the visuals to the opened state. IsOpened and the
 * given pet ID are written and read by SerializeBytes and DeserializeBytes. A three-second
 * canClick lock blocks repeat clicks while the box opens.
 */
using QuateVia.pets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace QuateVia.adventuremap {

    /// <summary>
    /// Unity refuses a second MapPetNode on the same GameObject, so registration and serialized
    /// state stay one per node.
    /// </summary>
    [DisallowMultipleComponent]
    public class MapPetNode : MapNodeState, IPathBlockingObject {
        [Header("Pet Surprise Box Node")]
        [SerializeField]
        ParticleSystem openingParticles = null;
        /// <summary>
        /// Each source is started with its own growing delay in OnConversationEnd; null skips
        /// sounds entirely.
        /// </summary>
        [SerializeField]
        List<AudioSource> openingSounds = null;

        /// <summary>
        /// Fluff is shown only while the box is unopened; ShowFluff dereferences it
        /// unconditionally, so it must be assigned.
        /// </summary>
        [Header("Fluff")]
        [SerializeField]
        GameObject fluff = null;

        /// <summary>
        /// Set on conversation end, on deserialization, or in HandleAlreadyOpened when no more pets
        /// can be given.
        /// </summary>
        public bool IsOpened { get; private set; }

        override public NodeType Type { get { return NodeType.PetSurpriseNode; } }

        /// <summary>
        /// Cached in Awake from a child; it must exist before Start and OnConversationEnd fire
        /// triggers on it.
        /// </summary>
        Animator animator = null;
        /// <summary>
        /// Only meaningful when IsOpened; it is stored after GiveRandomPet succeeds and serialized
        /// behind the opened flag.
        /// </summary>
        int givenPetID = 0;

        /// <summary>
        /// Cleared for three seconds after opening so OpenBox ignores clicks during the animation.
        /// </summary>
        bool canClick;

        void Awake() {
            // The matching UnregisterPetNode in OnDestroy checks HasInstance first, since PetState
            // may already be gone at teardown.
            PetState.Instance.RegisterPetNode(this);

            // Get the animator of the pet surprise box that is a child object
            // (the root object is the clickable trigger, should not be animated)
            animator = GetComponentInChildren<Animator>();

            canClick = true;
        }

        void Start() {
            HandleAlreadyOpened();
        }

        void OnDestroy() {
            if (PetState.HasInstance) {
                PetState.Instance.UnregisterPetNode(this);
            }
        }

        /// <summary>
        /// Loads a localized entry from the "Quests" table, treats each line as one variant and
        /// picks one at random. For example "Hi&lt;br&gt;there\nHello" yields either "Hi" and
        /// "there" on two lines, or "Hello".
        /// </summary>
        static string GetRandomText(string key) {
            string txt = Language.Get(key, "Quests");
            string[] allLines = txt.Split('\n');
            return allLines[UnityEngine.Random.Range(0, allLines.Length)].Replace("<br>", "\n");
        }

        /// <summary>
        /// Open the pet surprise box.
        /// </summary>
        public void OpenBox() {
            // While locked, even an opened box gives no feedback.
            if (!canClick) return;

            // The already-open text gets a null callback, so OnConversationEnd never runs twice
            // for the same box.
            if (IsOpened) {
                // Call display quest text for consistency in interface
                adventuremap.serialization.QuestState.DisplayQuestText(
                    GetRandomText("pets_GiftBoxAlreadyOpen"), null, gameObject, null);
            } else {

                // Display accept/option quest
                int numPlayerPets = 0;
                // With no player or progress the count stays zero and the first-box text is used.
                if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null) {
                    var progress = player.PlayerHandler.CurrentPlayer.progress;
                    var plrInventory = progress.GetSetting<PlayerInventory>(player.ProgressID.playerInventory, new PlayerInventory());
                    numPlayerPets = plrInventory.GetCardsOfCategory(CardCategory.PETS).Count;
                }

                // Both branches differ only in text; each ends in OnConversationEnd, which does
                // the actual opening.
                if (numPlayerPets <= 0) {
                    // Call display quest text for consistency in interface
                    adventuremap.serialization.QuestState.DisplayQuestText(
    GetRandomText("pets_FirstGiftBoxFound"), null, gameObject, OnConversationEnd);
                } else {
                    // first box when well have pets
                    adventuremap.serialization.QuestState.DisplayQuestText(
    GetRandomText("pets_GiftBoxFound"), null, gameObject, OnConversationEnd);
                }
            }
        }

        /// <summary>
        /// Marks the box opened before any of the pet checks, so an early return below still leaves
        /// it opened.
        /// </summary>
        void OnConversationEnd() {
            ShowFluff(false);
            IsOpened = true;
            animator.SetTrigger("Open");

            canClick = false;
            EventScheduler.Instance.ScheduleEvent(() => {
                canClick = true;
            }, 3f);

            // Sounds and particles
            if (openingSounds != null) {
                for (int i = 0; i < openingSounds.Count; i++) {
                    // Staggers playback: source 0 at 0.8 s, source 1 at 1.0 s, source 2 at 1.2 s.
                    openingSounds[i].PlayDelayed(0.8f + i * 0.2f);
                }
            }
            if (openingParticles != null) {
                openingParticles.Play();
            }

            // Handle banner
            if (AdventureMapLevelSelector.HasInstance) {
                // The game settings hold a flag set of card categories; a zero AND means pets are
                // not among them.
                if ((game.GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == 0) {
                    Debug.LogError("Pets are not enabled in this game! (PETS card category)");
                    return;
                }

                if (PlayerPets.Instance.Count <= 0) {
                    Debug.LogError("No pet assets available!");
                    return;
                }

                CardInfo cardInfo;
                // GiveRandomPet also adds the pet to the inventory and saves progress, so only the
                // banner is left here.
                if (GiveRandomPet(out cardInfo)) {
                    // Kept so SerializeBytes can store which pet this box gave.
                    givenPetID = cardInfo.prefabID;
                    try {
                        Card card = game.CardsMap.Instance.GetCard(cardInfo);
                        // The banner shows the pet picture plus used and total pet placements from
                        // PetState.
                        PetBannerPopup.Open(1.9f, card.GetPictureOrOverride(), PetState.Instance.UsedPetPlacements, PetState.Instance.TotalPetPlacements);
                    }
                    catch (Exception ex) {
                        Debug.LogError("Didn't find pet card for " + cardInfo);
                        Debug.LogException(ex);
                    }
                } else {
                    Debug.LogError("Could not give a new pet");
                }
            } else {
                // In testing? Show banner without texts
                PetBannerPopup.Open(1.9f, null, PetState.Instance.UsedPetPlacements, PetState.Instance.TotalPetPlacements);
            }
        }

        void ShowFluff(bool enabled) {
            fluff.SetActive(enabled);
        }

        /// <summary>
        /// Builds the list of pet cards the player lacks, weights each one so cheaper pets come up
        /// more often, and picks one with a cumulative roll. Returns false with newPet left as the
        /// default card when nothing can be given.
        /// </summary>
        static bool GiveRandomPet(out CardInfo newPet) {
            var progress = player.PlayerHandler.CurrentPlayer.progress;
            var plrInventory = progress.GetSetting<PlayerInventory>(player.ProgressID.playerInventory, new PlayerInventory());
            var ownedPetCards = plrInventory.GetCardsOfCategory(CardCategory.PETS);
            newPet = CardInfo.defaultCard;

            // Refuses early when the player already owns at least as many pets as there are pet
            // prefabs.
            if (ownedPetCards.Count >= PlayerPets.Instance.Count) {
                Debug.LogError("Can't give a new pet, player already has " + ownedPetCards.Count + " and we have " + PlayerPets.Instance.Count + " pet prefabs!");
                return false;
            }

            // Gather all relevant pets
            List<CardInfo> allPetCards = null;
            game.CardsMap.Instance.GetFilteredCardInfoList(ref allPetCards);

            allPetCards.RemoveAll(card => {
                return card.cardCategory != CardCategory.PETS;
            });

            allPetCards.RemoveAll(card => {
                // Removes any pet whose prefabID matches one the player already owns.
                return ownedPetCards.FindIndex(c => c.prefabID == card.prefabID) >= 0;
            });

            if (allPetCards.Count <= 0) {
                Debug.LogError("Should have pets to give here, but don't!");
                return false;
            }

            // Give randomly based on cost? Desired value of desire to give eg: cheaper things are more likely to be given
            float[] desires = new float[allPetCards.Count];
            int maxCost = 0;
            foreach (CardInfo card in allPetCards) {
                if (card.price > maxCost) maxCost = card.price;
            }

            float totalDesire = 0;
            for (int i = 0; i < desires.Length; i++) {
                // Weight is 1.1 minus price over the highest price, so the most expensive pet
                // keeps 0.1. Prices 0, 50 and 100 give 1.1, 0.6 and 0.1, which normalize to about
                // 0.61, 0.33 and 0.06; if every price is 0 each weight is 1.
                desires[i] = maxCost > 0 ? 1.1f - (float)allPetCards[i].price / maxCost : 1f;
                totalDesire += desires[i];
            }
            for (int i = 0; i < desires.Length; i++) {
                desires[i] /= totalDesire;
            }

            // Give a pet at random
            float rnd = UnityEngine.Random.value;
            totalDesire = 0;

            // Walks the running sum of normalized weights and takes the first pet whose cumulative
            // share reaches the roll.
            for (int i = 0; i < allPetCards.Count; i++) {
                totalDesire += desires[i];
                if (rnd <= totalDesire) {
                    newPet = allPetCards[i];
                    plrInventory.AddCard(newPet); // add to inventory
                    progress.SetSetting(player.ProgressID.playerInventory, plrInventory, player.DataChangeImportance.Normal);
                    return true;
                }
            }

            return false;
        }

        public override bool PostponeLevelCreation() {
            return IsOpened;
        }

        #region interface IPathBlockingObject

        public void UnblockPath() {
            // nothing, as is never a blocker
        }

        public bool BlocksPathUntilActivated() {
            return false;
        }

        #endregion

        /// <summary>
        /// Layout: a version byte 0, the opened flag, then the given pet ID as an int only when
        /// opened. DeserializeBytes reads the same order.
        /// </summary>
        public override byte[] SerializeBytes() {
            using (var stream = new MemoryStream()) {
                using (var writer = new BinaryWriter(stream)) {
                    writer.Write((byte)0); // version
                    writer.Write(IsOpened);
                    if (IsOpened) {
                        writer.Write(givenPetID);
                    }
                }
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes) {
            givenPetID = 0;
            using (var stream = new MemoryStream(bytes)) {
                using (var reader = new BinaryReader(stream)) {
                    // The version byte is read and ignored.
                    reader.ReadByte(); // version
                    IsOpened = reader.ReadBoolean();
                    if (IsOpened) {
                        givenPetID = reader.ReadInt32();
                    }
                }
            }
        }

        void HandleAlreadyOpened() {
            int count;
            // An unopened box is shown as opened when the player can receive no more pets.
            if (!IsOpened && !PlayerPets.CanGivePets(player.PlayerHandler.CurrentPlayer, out count)) {
                IsOpened = true; // no more pets to give!
            }

            if (IsOpened) {
                animator.SetTrigger("AlreadyOpened");
            }

            // Also hides the fluff on boxes that have just been marked opened above.
            ShowFluff(!IsOpened);
        }

    }
}
