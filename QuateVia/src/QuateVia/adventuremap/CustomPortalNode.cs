/*
 * A map node that, when activated, sends the player to another map scene through the
 * AdventureMapLevelSelector singleton. It goes either back to the previous map instance or to a
 * configured target scene. It passes the node's world position and an optional sound along with
 * the request. The node always postpones level creation and has no bytes to save or load.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class CustomPortalNode : MapNodeState
    {
        [Header("Custom Portal Node")]
        [SerializeField] private SceneField targetMap;
        [SerializeField, Tooltip("If set, Target Map is ignored and player returns to the previous map instance.")] private bool goBackToPreviousMap;

        [Space]
        [SerializeField] private AudioClip sound;

        public override NodeType Type => NodeType.PortalNode;

        /// <summary>
        /// The checks run in this order: selector present, go-back flag, non-empty target, scene
        /// listed. Because the go-back branch returns before the target is read, an empty Target
        /// Map is never reported when the flag is set.
        /// </summary>
        public override void OnActivate()
        {
            if (!AdventureMapLevelSelector.HasInstance)
            {
                Debug.LogError("Couldn't find adventure map level selector!?");
                return;
            }

            if (goBackToPreviousMap)
            {
                AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position, sound);
                return;
            }
            
            // The SceneField is checked here through its string conversion, the same conversion
            // the cast below uses for the log message.
            if (string.IsNullOrEmpty(targetMap))
            {
                Debug.LogError("No target map set!");
                return;
            }

            // HasScene looks through both the regular and the extra scenes for the LetterSounds
            // game ID. A target that exists only in build settings but not in that list is refused
            // here.
            if (AdventureMapLevelSelector.Instance.mapScenes.HasScene(targetMap))
            {
                AdventureMapLevelSelector.Instance.GotoMap(targetMap, transform.position, sound);
            }
            else
            {
                Debug.LogError("Target map scene " + (string) targetMap + " is not available!");
            }
        }

        /// <summary>
        /// Always answers true to the base class's query, whatever the node's state.
        /// </summary>
        public override bool PostponeLevelCreation()
        {
            return true;
        }

        /// <summary>
        /// This node keeps no saved state, so it writes null and ignores any bytes it is given.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
    }
}
