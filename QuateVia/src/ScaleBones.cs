/*
 * On Start, finds each named bone under root by a case-insensitive name match and multiplies its
 * local scale by the configured scale; names with no match are skipped.
 */
using QuateVia;
using UnityEngine;

public class ScaleBones : MonoBehaviour
{
    public Transform root;
    public BoneScale[] boneScales;

    private void Start()
    {
        if (root != null && boneScales != null && boneScales.Length > 0)
        {
            foreach (BoneScale boneScale in boneScales)
            {
                Transform bone = root.FindTransformInChildrenIgnoreCase(boneScale.bone);
                if (bone != null)
                {
                    Vector3 origScale = bone.localScale;
                    // Component-wise, so (1,2,1) scaled by (2,0.5,1) gives (2,1,1).
                    bone.localScale = Vector3.Scale(origScale, boneScale.scale);
                }
            }
        }
    }

    [System.Serializable]
    public struct BoneScale
    {
        public string bone;
        public Vector3 scale;
    }
}
