/*
 * Shows a banner for a newly found pet, with the pet's image and a found/total counter, then opens
 * the animated banner. The static Open uses the instance registered in Awake and cleared in
 * OnDestroy. When no instance exists, Open loads the popup prefab from Resources asynchronously,
 * instantiates it, hides it and forwards to the instance. The pet button closes the banner and, on
 * the adventure map, schedules the pets inventory tab.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// A banner popup for new pets.
    /// </summary>
    public class PetBannerPopup : AnimatedBannerPopup
    {
        [Header("Pet banner")]
        [SerializeField] private Image petButtonImage;
        [SerializeField] private TMP_Text detailsText;    // n unlocked pets / m total pets
        private static ScheduledEventMethod ael;
        static PetBannerPopup _instance;
        protected override void Awake()
        {
            base.Awake();
            // Registers this object so static Open can reach it without loading the prefab again.
            _instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the reference sends the next Open down the prefab-loading path instead of
            // to a destroyed object.
            _instance = null;
        }

        public static void Open(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
        {
            if (_instance == null)
            {
                Resources.LoadAsync<GameObject>("PetBannerPopup").completed += (AsyncOperation prefab) =>
                {
                    GameObject go = UnityEngine.Object.Instantiate((prefab as ResourceRequest).asset as GameObject);
                    if (go == null || _instance == null)
                    {
                        // check the null-ness again, the item might've become available through other popup calls while
                        // the prefab was loading
                        Debug.LogError("Failed to load pet banner!");
                        return;
                    }
                    // The new copy starts hidden.
                    go.SetActive(false);
                    _instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
                };
            }
            else
                _instance.OpenInternal(bannerDelay, petSprite, foundPets, totalPets);
        }

        private void OpenInternal(float bannerDelay, Sprite petSprite, int foundPets, int totalPets)
        {
            petButtonImage.sprite = petSprite;
            // Fills a localized format from the Quests table; for example, 3 found of 12 total
            // gives its two placeholders 3 and 12.
            detailsText.text = string.Format(Language.Get("pets_FoundPetsCounter", "Quests"), foundPets, totalPets);

            Open(bannerDelay);
        }

        public void OpenPetsInventory()
        {
            // Do not do anything while in the testing sequence
            if (Ekapeli.EkapeliInstance.testRobotActive)
            {
                return;
            }

            // Closing first means the Close override's point award and button refresh run before
            // the inventory is scheduled.
            Close();

            if (AdventureMapLevelSelector.HasInstance)
            {
                ScheduledEventMethod ael = () =>
                {
                    AdventureMapLevelSelector.Instance.inventoryActivator.OpenInventory(BaseInventory.InventoryTab.Pets);
                };
                // The pets tab opens 0.5 seconds later through the scheduler instead of at once.
                EventScheduler.Instance.ScheduleEvent(ael, 0.5f);
            }
        }

        public override void Close()
        {
            // Every close, not just the pet button's, adds 2000 to the points counter before the
            // base close runs.
            PointsCounter.Increase(2000);
            AvatarButtonManager.UpdateButtonsAvailability();

            base.Close();
        }
    }
}
