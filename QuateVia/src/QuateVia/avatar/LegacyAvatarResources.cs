/*
 * Creatable asset adding female and male head materials and a pupil material to avatar resources.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    [CreateAssetMenu(menuName = "Avatar/Legacy avatar resources")]
    public class LegacyAvatarResources : BaseAvatarResources
    {
        [Header("Legacy avatar")]
        public Material femaleHeadMaterial;
        public Material maleHeadMaterial;
        public Material pupilMaterial;
    }
}
