/*
 * Level node on the adventure map. It grows in with a delayed pop-up animation and opens a radial
 * menu of up to three next levels. On level completion it shrinks away, then is deleted or hidden
 * for later respawn, depending on whether free roaming is restricted. It blocks the avatar's path
 * until unblocked and remembers its owner path as two node IDs. It saves animation, path and
 * hidden state in a versioned byte format that DeserializeBytes reads back before re-registering,
 * fixing scale and replaying the appearance. Tween IDs are shared so OnDestroy can stop running
 * tweens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using QuateVia;
using QuateVia.sound;
using QuateVia.levels;
using Prime31.GoKitLite;
using UnityEngine.Playables;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MapObjectClickable))]
    public class MapLevelNode : MapNodeState, IPathBlockingObject
    {
        [Header("Level node")]
        private bool appearAnimPlayed;

        public const int LEVEL_CHOICES_TO_REQUEST = 3;

        /// <summary>
        /// GoKitLite tween IDs. Zero means no tween was started, which both OnDestroy and the
        /// PlayAppearAnimation guard rely on.
        /// </summary>
        private int scaleTweenID;
        private int moveTweenID;
        private int shadowTweenID;

        [Header("Level complete effect")]
        [SerializeField] private ParticleSystem levelCompleteEffect;
        [SerializeField] private AudioClip levelCompleteSound;

        /// <summary>
        /// Endpoint node IDs of the owner path, kept as plain ints so they can be saved.
        /// </summary>
        private int ownerPathNodeA;
        private int ownerPathNodeB;
        /// <summary>
        /// Set when a completed node is hidden instead of deleted, so that a reload hides it again.
        /// </summary>
        private bool shouldDeactivateRespawningLevel;

        public override NodeType Type { get { return NodeType.LevelNode; } }

        void Start()
        {
            // Without an avatar the distance stays 0, and the delay is just the base 0.5 s.
            float distToAvatar = 0.0f;

            if (AvatarNavigator.HasInstance)
            {
                distToAvatar = (AvatarNavigator.Instance.transform.position - transform.position).magnitude;
            }

            // Farther nodes appear later. At 20 units away the delay is 0.5 + 2 = 2.5 s.
            StartCoroutine(PlayAppearAnimation(0.5f + distToAvatar * 0.1f));

            if (AdventureMap.HasInstance)
            {
                AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
            }
        }

        private IEnumerator PlayAppearAnimation(float delay)
        {
            // A started scale tween means the appearance is already running or done, so a second
            // call exits.
            if (scaleTweenID != 0)
            {
                yield break;
            }

            shouldDeactivateRespawningLevel = false;

            var billboard = GetComponent<MapBillboard>();
            var targetScale = new Vector3(5.183008f, 5.183008f, 5.183008f);

            if (appearAnimPlayed)
            {
                // A node that already played and sits at the target scale needs no animation. One
                // that played but is off-scale tweens from its current pose, without the shrink
                // below.
                if ((billboard.billboard.localScale - targetScale).sqrMagnitude < 0.001f)
                {
                    yield break;
                }
            } 

            if (!appearAnimPlayed)
            {
                // Starts nearly invisible and 2 units lower, so the tweens below pop it up into
                // place.
                billboard.billboard.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                billboard.shadow.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                billboard.billboard.transform.localPosition = billboard.billboard.localPosition + new Vector3(0, -2, 0);
            }

            yield return new WaitForSeconds(delay);

            // Scale, shadow and position tweens run in parallel with a back ease-out overshoot.
            // Scale and shadow take 1 s; movement takes 0.7 s.
            scaleTweenID = GoKitLite.instance.scaleTo(billboard.billboard, 1.0f, targetScale)
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();

            shadowTweenID = GoKitLite.instance.scaleTo(billboard.shadow.transform, 1.0f, new Vector3(0.1579476f, 0.1579476f, 0.1579476f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();

            moveTweenID = GoKitLite.instance.localPositionTo(billboard.billboard, 0.7f, new Vector3(0,0,0))
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();

            // Waits out the longest tween before marking the animation as played.
            yield return new WaitForSeconds(1.0f);
            appearAnimPlayed = true;
        }

        private void OnDestroy()
        {
            // Mirrors the registration done in Start and DeserializeBytes.
            if (AdventureMap.HasInstance)
            {
                AdventureMap.Instance.NodeManager.UnregisterLevelStarNode(this);
            }
            if (GoKitLite.HasInstance)
            {
                // Each ID is checked for zero because not every path starts all three tweens.
                if (scaleTweenID != 0)
                {
                    GoKitLite.instance.stopTween(scaleTweenID);
                }

                if (shadowTweenID != 0)
                {
                    GoKitLite.instance.stopTween(shadowTweenID);
                }

                if (moveTweenID != 0)
                {
                    GoKitLite.instance.stopTween(moveTweenID);
                }
            }
        }

        public void ShowLevelMenu()
        {
            if (AdventureMapLevelSelector.HasInstance == false)
            {
                Debug.LogError("No AdventureMapLevelSelector!");
                return;
            }

            // A null or empty result leaves the menu closed.
            var levels = serialization.AdventureState.Instance.GetNextPlayLevels(LEVEL_CHOICES_TO_REQUEST);
            if (levels == null || levels.Count <= 0)
            {
                Debug.LogWarning("No available levels to play?");
                return;
            }

            Transform laptop = null;
            float delayMs = 0.0f;

            var avatar = AvatarNavigator.Instance.GetComponent<QuateVia.avatar.BaseAvatar>();
            PlayableDirector animationDirector = null;
            // Only the new avatar model plays the book animation. Otherwise the menu opens with no
            // book transform and no delay.
            if(avatar.IsNewAvatarModel == true)
            {
                var avatarCustomization = avatar.ModelInstance.GetComponentInChildren<QuateVia.avatar.NewAvatarCustomization>();

                animationDirector = avatar.ModelInstance.GetComponent<PlayableDirector>();
                if (animationDirector != null && avatarCustomization != null && avatarCustomization.levelBookOpenSequence != null)
                {
                    if(avatarCustomization.levelBook != null)
                    {
                        laptop = avatarCustomization.levelBook;
                    }

                    // Hold keeps the open pose until the close sequence plays when the menu
                    // closes.
                    animationDirector.Play(avatarCustomization.levelBookOpenSequence, DirectorWrapMode.Hold);
                    // Half the director's duration is passed on as the menu delay, so the menu
                    // appears partway through the opening animation.
                    delayMs = (float)animationDirector.duration * 0.5f;
                    AdventureMapLevelSelector.Instance.radialLevelMenu.onMenuClosing = ()=>
                    {
                        if (animationDirector != null && avatarCustomization != null && avatarCustomization.levelBookCloseSequence != null)
                        {
                            animationDirector.Play(avatarCustomization.levelBookCloseSequence, DirectorWrapMode.None);
                        }
                    };
                }
            }

            // Picking a level starts it with this node passed as the source node.
            AdventureMapLevelSelector.Instance.radialLevelMenu.PresentLevels(levels, (nextLevel) => { AdventureMapLevelSelector.Instance.StartLevelNode(nextLevel, this); }, transform.position, AdventureMap.Instance.MapCamera, laptop, delayMs);
        }

        internal void OnLevelComplete()
        {
            // Disabling the clickable stops the menu from reopening during the shrink.
            var clickable = GetComponent<MapObjectClickable>();
            if (clickable != null)
            {
                clickable.enabled = false;
            }

            // Shrinks to near zero over 0.75 s after a 0.4 s delay. The ID is stored so OnDestroy
            // can stop the tween.
            var tween = GoKitLite.instance.scaleTo(transform, 0.75f, new Vector3(0.001f, 0.001f, 0.001f)).setDelay(0.4f).setEaseFunction(GoKitLiteEasing.Back.EaseIn);
            scaleTweenID = tween.getId();
            // At 1.05 s the effects fire just before the shrink ends at 1.15 s.
            StartCoroutine(LevelCompleteEffectsRoutine(1.05f));

            // With free roaming, the node is removed from map data and destroyed when the tween
            // ends. Otherwise it is only deactivated and flagged, which keeps it for
            // RespawnLevelNode.
            if (!game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming)
            {
                AdventureMap.Instance.DeleteMapObject(GetComponent<serialization.DynamicMapObject>().mapObjectID);

                tween.setCompletionHandler((transform) =>
                {
                    Destroy(transform.gameObject);
                });
            }
            else
            {
                shouldDeactivateRespawningLevel = true;
                tween.setCompletionHandler((transform) =>
                {
                    transform.gameObject.SetActive(false);
                });
            }
        }

        private IEnumerator LevelCompleteEffectsRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (levelCompleteSound != null)
            {
                SoundEngine.Instance.Play(levelCompleteSound);
            }

            if (levelCompleteEffect != null)
            {
                var effect = GameObject.Instantiate(levelCompleteEffect) as ParticleSystem;
                // The effect is placed at the billboard rather than at the node root.
                effect.transform.position = GetComponent<MapBillboard>().billboard.position;
            }
        }

        public void UnblockPath()
        {
            // Disabling the obstacle lets navigation pass through once the level is cleared.
            var navObstacle = GetComponent<NavMeshObstacle>();
            if (navObstacle != null)
            {
                navObstacle.enabled = false;
            }
        }

        public void RespawnLevelNode()
        {
            // Undoes UnblockPath and OnLevelComplete: it restores the obstacle and click handling,
            // then the scale the shrink tween left near zero.
            var navObstacle = GetComponent<NavMeshObstacle>();
            if (navObstacle != null)
            {
                navObstacle.enabled = true;
            }

            var clickable = GetComponent<MapObjectClickable>();
            if (clickable != null)
            {
                clickable.enabled = true;
            }

            transform.localScale = Vector3.one;
            // Clears the respawn permission before the node becomes active again.
            CanRespawn = false;

            gameObject.SetActive(true);
            shouldDeactivateRespawningLevel = false;
            // Resetting the played flag and the tween IDs lets PlayAppearAnimation pass its guard
            // and replay the full shrink-and-grow with no delay.
            appearAnimPlayed = false;
            scaleTweenID = moveTweenID = shadowTweenID = 0;
            StartCoroutine(PlayAppearAnimation(0));

            
        }

        /// <summary>
        /// Set from outside; this class only clears it, in RespawnLevelNode.
        /// </summary>
        public bool CanRespawn { get; set; }

        public bool BlocksPathUntilActivated()
        {
            // The node blocks its path until UnblockPath disables the obstacle.
            return true;
        }

        public MapPath OwnerPath
        {
            get
            {
                MapPath ownerPath = null;
                if (AdventureMap.HasInstance)
                {
                    // Looked up from the stored IDs on every read, so it follows the path
                    // manager's current paths; null when there is no adventure map.
                    ownerPath = AdventureMap.Instance.PathManager.GetPathBetween(ownerPathNodeA, ownerPathNodeB);
                }
                return ownerPath;
            }
            set
            {
                // Stores only the endpoint IDs, so the value must not be null.
                ownerPathNodeA = value.fromID;
                ownerPathNodeB = value.toID;
            }
        }

        public override bool PostponeLevelCreation()
        {
            // Level nodes ask for level creation to be postponed, unlike the base default of
            // false.
            return true;
        }

        public override byte[] SerializeBytes()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    // Version 2 layout is the version byte, the played flag, two Int32 path IDs
                    // and the deactivation flag, 11 bytes in all.
                    writer.Write((byte)2); // version
                    writer.Write(appearAnimPlayed);
                    writer.Write(ownerPathNodeA);
                    writer.Write(ownerPathNodeB);
                    writer.Write(shouldDeactivateRespawningLevel);
                }
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Clear current owner path (if saved previously, it will use those)

            ownerPathNodeA = 0;
            ownerPathNodeB = 0;
            // These defaults stay in place for any field an older version does not contain.
            shouldDeactivateRespawningLevel = false;

            // A single byte is the oldest format, holding only the played flag. This branch
            // returns before registration, scale repair and the appear animation.
            if (bytes.Length == 1)
            {
                appearAnimPlayed = bytes[0] == 1;
                return;
            }
            else
            {
                using (var stream = new System.IO.MemoryStream(bytes))
                {
                    using (var reader = new System.IO.BinaryReader(stream))
                    {
                        var version = reader.ReadByte();
                        appearAnimPlayed = reader.ReadBoolean();
                        // Version 0 stops after the flag, version 1 adds the path IDs, and version
                        // 2 adds the deactivation flag.
                        if(version >= 1)
                        {
                            ownerPathNodeA = reader.ReadInt32();
                            ownerPathNodeB = reader.ReadInt32();
                        }
                        if (version >= 2)
                        {
                            shouldDeactivateRespawningLevel = reader.ReadBoolean();
                        }
                    }
                }
            }

            if (AdventureMap.HasInstance)
            {
                AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
            }

            // Repairs a scale left near zero by the completion shrink. Vector3.one has a magnitude
            // of about 1.73, while a scale of 0.001 falls far under 0.9.
            if (this.transform.localScale.magnitude < 0.9f)
            {
                this.transform.localScale = new Vector3(1, 1, 1);
            }
            // A completed node stays hidden only while free roaming is restricted.
            if (this.shouldDeactivateRespawningLevel && game.GameSettings.adventureMapSettings.RestrictPlayerFreeRoaming)
            {
                this.gameObject.SetActive(false);
            }
            // Only an active object can run the coroutine, and PlayAppearAnimation exits early if
            // the node already sits at full scale.
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(PlayAppearAnimation(0.0f));
            }
        }
    }

}
