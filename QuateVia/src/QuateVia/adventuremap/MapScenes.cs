/*
 * A ScriptableObject that lists the map scenes. It picks the first active game-specific entry
 * whose ID list contains the game, falling back to the default list. Every lookup here uses
 * GameID.LetterSounds. SceneAssets caches the regular scenes on first read, while AllSceneAssets
 * builds a fresh list each call that adds any extra scenes. HasScene searches that fuller list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace QuateVia.adventuremap
{
    [CreateAssetMenu(menuName = "Adventure Map/Map Scenes List")]
    public class MapScenes : ScriptableObject
    {
        [Header("All these need to be included in build settings!")]
        [SerializeField, Tooltip("These map scenes will be used unless game ID specific override list is given.")]
        private List<SceneField> defaultSceneAssets;

        [Header("Game specific scenes")]
        [SerializeField]
        private GameSceneAssets[] gameSceneAssets;

        [Serializable]
        private class GameSceneAssets
        {
            public List<GameID> gameID;
            
            [Tooltip("Regular map scenes that are rotated when going through normal portals.")]
            public List<SceneField> scenes;
            
            [Tooltip("Custom extra scenes that are only visited with custom portals.")]
            public List<SceneField> extraScenes;
            
            public bool overrideActive = true;
        }

        /// <summary>
        /// Not saved with the asset. It is filled on first read and not rebuilt afterwards, so
        /// later edits to the lists are not reflected in it.
        /// </summary>
        [NonSerialized]
        private List<SceneField> sceneAssets;

        public List<SceneField> SceneAssets
        {
            get
            {
                if (sceneAssets == null)
                {
                    sceneAssets = new List<SceneField>();
                    sceneAssets.AddRange(GetScenesForGame(GameID.LetterSounds));
                }

                // The error is logged on every read while the list is empty, not just once.
                if (sceneAssets.Count <= 0)
                {
                    Debug.LogError("No map scenes!?");
                }
                
                return sceneAssets;
            }
        }
        
        public List<SceneField> AllSceneAssets
        {
            get
            {
                var returned = new List<SceneField>();
                returned.AddRange(GetScenesForGame(GameID.LetterSounds));

                var extraScenes = GetExtraScenesForGame(GameID.LetterSounds);
                if (extraScenes != null && extraScenes.Count > 0)
                {
                    returned.AddRange(extraScenes);
                }
                
                return returned;
            }
        }

        /// <summary>
        /// Null or empty names return false; otherwise each regular and extra scene is compared
        /// through EqualsIgnoreCase.
        /// </summary>
        public bool HasScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                return false;
            }

            foreach (var sceneField in AllSceneAssets)
            {
                if (sceneName.EqualsIgnoreCase(sceneField))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first active entry containing the ID wins, so the order of gameSceneAssets matters;
        /// inactive entries are skipped.
        /// </summary>
        private List<SceneField> GetScenesForGame(GameID gameID)
        {
            foreach (var sa in gameSceneAssets)
            {
                if (sa.overrideActive && sa.gameID.Contains(gameID))
                {
                    return sa.scenes;
                }
            }

            return defaultSceneAssets;
        }

        /// <summary>
        /// Returns null when no entry matches, since the default list has no extra scenes.
        /// </summary>
        private List<SceneField> GetExtraScenesForGame(GameID gameID)
        {
            foreach (var sa in gameSceneAssets)
            {
                if (sa.overrideActive && sa.gameID.Contains(gameID))
                {
                    return sa.extraScenes;
                }
            }

            return null;
        }
    }
}
