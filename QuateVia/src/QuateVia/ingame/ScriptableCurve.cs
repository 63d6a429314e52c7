using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>An animation curve kept as an asset, so several objects share one curve (a jump, a swing).</summary>
    [CreateAssetMenu(menuName = "QuateVia/Curve")]
    public class ScriptableCurve : ScriptableObject
    {
        public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float Evaluate(float time)
        {
            return curve != null ? curve.Evaluate(time) : time;
        }
    }
}
