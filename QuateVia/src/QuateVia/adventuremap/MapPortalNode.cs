/*
 * Runs a map node that acts as the start or end portal between adventure maps. Activation sends
 * the avatar to the previous map from a Start portal and to the next map otherwise, unless
 * free-roaming restrictions block going back. The portal type picks which visuals are shown and is
 * saved as a single byte. On load, a Start portal hides itself when there is no earlier map to
 * return to.
 */
using QuateVia.adventuremap.serialization;
using System;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Unity prevents a second portal node on the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public class MapPortalNode : MapNodeState {
        [Header("Portal node")]
        public PortalType portalType = PortalType.Random;
        [SerializeField]
        private GameObject startPortalVisuals = null;
        [SerializeField]
        private GameObject endPortalVisuals = null;

        override public NodeType Type { get { return NodeType.PortalNode; } }

        void Start() {
            SetPortalType(portalType);
        }

        override public void OnActivate() {
            // Only going back is limited; the restriction handler returning true stops the
            // activation.
            if (portalType == PortalType.Start &&
                game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming &&
                LimitExtraActivitiesHandler.HandleRestriction()) {
                // Could not go back: limited max-activity counts
                return;
            }

            if (!AdventureMapLevelSelector.HasInstance) {
                Debug.LogError("Couldn't find adventure map level selector!?");
                return;
            }

            // Random falls through to the else branch and therefore moves forward like End.
            if (portalType == PortalType.Start) {
                AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position, null);
            } else {
                AdventureMapLevelSelector.Instance.GotoNextMap(transform.position, null);
            }
        }

        public override bool PostponeLevelCreation() {
            return true;
        }

        /// <summary>
        /// Random hides both visuals, since neither equality holds.
        /// </summary>
        public void SetPortalType(PortalType type) {
            portalType = type;
            if (startPortalVisuals != null) {
                startPortalVisuals.SetActive(type == PortalType.Start);
            }
            if (endPortalVisuals != null) {
                endPortalVisuals.SetActive(type == PortalType.End);
            }
        }

        public override byte[] SerializeBytes() {
            // The enum is stored as one byte, so its values must stay within 0 to 255 and keep
            // their numbers for old saves to load.
            var data = new byte[] { (byte)portalType };
            return data;
        }

        public override void DeserializeBytes(byte[] bytes) {
            SetPortalType((PortalType)bytes[0]);

            // A Start portal on the first map in the history would lead nowhere, so the node is
            // switched off.
            if (gameObject.activeSelf && portalType == PortalType.Start && !AdventureState.Instance.HasEarlierMapHistory) {

                if (Game.IsDebugBuild) {
                    Debug.Log("Deactivating portal " + gameObject + ", no earlier maps in map history..");
                }
                gameObject.SetActive(false);
            }
        }

        public void Update() {
            // Should face towards avatar
            if (portalType == PortalType.End && endPortalVisuals != null) {
                // Turns the end portal visuals toward the avatar every frame.
                endPortalVisuals.transform.LookAt(AvatarNavigator.Instance.transform);
            }
        }

        public enum PortalType {
            Random = 0,
            Start = 1,
            End = 2
        }
    }
}
