/*
 * Asset base type holding an avatar's model prefab and animator Avatar.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
    public abstract class BaseAvatarResources : ScriptableObject
    {
        public GameObject modelPrefab;
        public Avatar animatorAvatar;
    }
}
