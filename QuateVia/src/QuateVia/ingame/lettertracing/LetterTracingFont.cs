/*
 * Holds a TextMesh Pro font asset with a plain and an overlay material, creatable from the asset
 * menu.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.lettertracing
{
    [CreateAssetMenu]
    public class LetterTracingFont : ScriptableObject
    {
        public Material fontMaterialPlain;
        public Material fontMaterialOverlay;

        public TMP_FontAsset fontAsset;
    }
}
