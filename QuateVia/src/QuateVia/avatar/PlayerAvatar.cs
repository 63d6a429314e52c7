/*
 * Player avatar that takes its appearance from a PlayerAvatarSettings object, by default the one
 * saved on the current player. Awake fills in player data and settings, passes them to the base
 * class as avatarCustomization and marks itself initialized. It then restores any unfinished timed
 * scaling effect and routes item equip events into the settings. Settings assigned later are
 * applied at once while the object is active; otherwise the change is only flagged.
 */
using QuateVia.avatar.items;
using QuateVia.player;
using QuateVia.Protobuf;
using UnityEngine;

namespace QuateVia.avatar
{
    public class PlayerAvatar : BaseAvatar
    {
        /// <summary>
        /// Static, so it applies to every PlayerAvatar. When false, RestoreScaleEffect does
        /// nothing.
        /// </summary>
        internal static bool restoreScalerEffect = true;

        PlayerAvatarSettings _avatarSettings;

        [Header("Player Avatar")]
        public bool useCurrentPlayerAvatar = true;

        public bool initialized { get; private set; }

        public Player playerData { get; set; }

        /// <summary>
        /// Returns the first Player-tagged object that has a PlayerAvatar, or null if there is
        /// none.
        /// </summary>
        public static GameObject FindActivePlayerAvatar()
        {
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject player in players)
            {
                if (player.GetComponent<PlayerAvatar>() != null)
                {
                    return player;
                }
            }

            return null;
        }

        protected override void Awake()
        {
            if (playerData == null)
            {
                playerData = PlayerHandler.CurrentPlayer;
            }

            if (playerAvatarSettings == null)
            {
                if (useCurrentPlayerAvatar && playerData != null)
                {
                    playerAvatarSettings = playerData.avatarSettings;
                    // The player's gender is copied into the saved settings.
                    playerAvatarSettings.Gender = playerData.gender;
                }
                else
                {
                    // Fresh settings are used when the current player is not wanted or there is
                    // none.
                    playerAvatarSettings = new PlayerAvatarSettings();
                }
            }

            // The setter ran while initialized was false, so it only flagged updated. The base
            // class gets the settings here.
            avatarCustomization = _avatarSettings;
            base.Awake();
            // Only from this point on does the settings setter apply changes immediately.
            initialized = true;

            RestoreScaleEffect();
            itemEquipListener = EquipItem;
        }

        private void RestoreScaleEffect()
        {
            if (!restoreScalerEffect)
            {
                return;
            }

            if (this.playerData == null)
            {
                return;
            }

            // Runs only if no scaler exists in the scene, so an existing one is not duplicated.
            TimedAvatarScaler restoredScaler = FindObjectOfType<TimedAvatarScaler>();

            if (restoredScaler == null)
            {
                ProtoTimedAvatarScaler data = this.playerData.progress.GetSetting<ProtoTimedAvatarScaler>(ProgressID.avatarScalerData, null);
                if (data != null)
                {
                    // Elapsed time is measured in tracked play seconds.
                    float secondsSinceStarted = playerData.analysisData.TotalGameTimeSeconds - data.startTimeStamp;

                    if (Game.IsDebugBuild)
                        ErrorLog.LogInfo("ABOUT TO RESTORE SCALER, elapsed play time: " + secondsSinceStarted + " / " + (data.durationInMinutes * 60));
                    if (secondsSinceStarted < data.durationInMinutes * 60)
                    {
                        restoredScaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();

                        // The duration is reduced by the elapsed minutes. For example, 10 minutes
                        // with 240 s elapsed leaves 6.
                        data.durationInMinutes = Mathf.Max(0, data.durationInMinutes - secondsSinceStarted / 60);

                        restoredScaler.ProtoData = data;

                        if (Game.IsDebugBuild)
                            ErrorLog.LogInfo("RESTORING.. " + data.durationInMinutes);

                        restoredScaler.StartScaler(true);
                    }
                    else
                    {
                        // Expired scaler data is removed from progress.
                        this.playerData.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);
                    }
                }
            }
        }

        public void EquipItem(WearableItem itemDefinition, bool worn)
        {
            if (worn)
            {
                playerAvatarSettings.EquipItem(itemDefinition.prefabID);
            }
            else
            {
                playerAvatarSettings.UnEquipItem(itemDefinition.prefabID);
            }
        }

        public PlayerAvatarSettings playerAvatarSettings
        {
            get
            {
                return _avatarSettings;
            }

            set
            {
                _avatarSettings = value;

                // An inactive or uninitialized avatar only records that colors need updating.
                if (initialized && gameObject.activeInHierarchy)
                {
                    UpdateGender(false);
                    UpdateItemsAndColors(true);
                }
                else
                {
                    updated = UpdateType.Colors;
                }
            }
        }
    }
}
