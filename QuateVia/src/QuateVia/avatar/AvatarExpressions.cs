/*
 * Drives a face mesh from one happiness value kept in -1..1. Negative values weight blend shape 3
 * and positive values weight blend shape 2, each scaled to 0..100. An expression name sets
 * happiness to 1, -1 or 0 and starts a hold timer. Once the timer runs out, Update eases happiness
 * back toward zero, faster from negative (0.4 per second) than from positive (0.15 per second).
 * While holdExpression is set, both the timer and the easing are paused.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class AvatarExpressions : BaseAvatarExpressions
    {

        [SerializeField] private SkinnedMeshRenderer skin;

        private float holdExpressionFor;

        public override float Happiness
        {
            get { return _happiness; }
            set
            {
                // Clamping here keeps every write in range, including the easing steps in Update,
                // and the skin refresh after each write keeps the mesh in step with the value.
                _happiness = Mathf.Clamp(value, -1, 1);
                UpdateSkin();
            }
        }

        public void Start()
        {
            // When no renderer was assigned in the inspector, the one on the child named HeadModel
            // is used.
            if (skin == null)
            {
                var headModel = transform.FindTransformInChildren("HeadModel").gameObject;
                skin = headModel.GetComponent<SkinnedMeshRenderer>();
            }
            UpdateSkin();
        }

        private void UpdateSkin()
        {
            if (skin != null)
            {
                // Only one of the two shapes is ever nonzero: a happiness of -0.5 gives shape 3 a
                // weight of 50 and shape 2 a weight of 0.
                skin.SetBlendShapeWeight(3, _happiness < 0 ? -_happiness * 100 : 0);
                skin.SetBlendShapeWeight(2, _happiness > 0 ? _happiness * 100 : 0);
            }
        }

        public void Update()
        {
            if (!holdExpression)
            {
                if (holdExpressionFor > 0)
                {
                    holdExpressionFor -= Time.deltaTime;
                }
                else
                {
                    if (Happiness > 0)
                    {
                        Happiness -= Time.deltaTime * 0.15f;
                        // Stops at zero so that a long frame cannot push a positive value
                        // negative, which the next branch would then start easing in the same
                        // frame.
                        if (Happiness < 0) { Happiness = 0; }
                    }

                    if (Happiness < 0)
                    {
                        Happiness += Time.deltaTime * 0.4f;
                        if (Happiness > 0) { Happiness = 0; }
                    }
                }
            }
        }



        public override void SetCurrentExpression(string expressionName, float holdForSeconds)
        {
            MapExpressionToHappiness(expressionName);
            // Update counts this down before any easing starts, so the expression stays at full
            // strength for that many seconds.
            holdExpressionFor = holdForSeconds;
        }

        public override void SetCurrentExpression(string expressionName)
        {
            MapExpressionToHappiness(expressionName);
            holdExpressionFor = BaseAvatarExpressions.DEFAULT_EXPRESSION_DURATION;
        }

        private void MapExpressionToHappiness(string expressionName)
        {
            // Matching ignores case, and any unlisted name gives a neutral value of 0.
            switch (expressionName.ToLowerInvariant())
            {
                case "smile":
                case "laugh":
                    Happiness = 1;
                    break;
                case "sad":
                case "disappointed":
                case "angry":
                    Happiness = -1;
                    break;
                default:
                    Happiness = 0;
                    break;
            }
        }
    }
}
