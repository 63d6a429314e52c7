/*
 * Abstract expression controller for avatars. It keeps a happiness value clamped to -1..1 and
 * turns enum-named or random mood requests into calls to two abstract string overloads that
 * subclasses implement.
 */
using Candlelight;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
    public abstract class BaseAvatarExpressions : MonoBehaviour
    {
        public const float DEFAULT_EXPRESSION_DURATION = 1.5f;


        [SerializeField]
        [PropertyBackingField("Happiness", typeof(RangeAttribute), -1.0f, 1.0f)]
        protected float _happiness;


        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name when loading.
        /// </summary>
        [FormerlySerializedAs("HoldExpression")]
        public bool holdExpression = false;


        public virtual float Happiness
        {
            get { return _happiness; }
            set
            {
                // Out-of-range input is clamped rather than rejected, so 1.5 becomes 1 and -3
                // becomes -1.
                _happiness = Mathf.Clamp(value, -1, 1);
            }
        }

        public void SetCurrentExpression(ExpressionName expression, float holdForSeconds)
        {
            // The enum member's name is the string passed on, so renaming a member changes the
            // expression requested.
            SetCurrentExpression(expression.ToString(), holdForSeconds);
        }

        public void SetCurrentExpression(ExpressionName expressionName)
        {
            SetCurrentExpression(expressionName.ToString());
        }

        public void SetRandomHappyExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
        {
            // Random.value lies in 0..1, so Happy2 is chosen about 70% of the time and Happy1
            // about 30%.
            float p = Random.value;

            if (p < 0.7f)
                SetCurrentExpression(ExpressionName.Happy2, holdForSeconds);
            else
                SetCurrentExpression(ExpressionName.Happy1, holdForSeconds);
        }

        public void SetRandomSadExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
        {
            // Sad1 and Sad2 are equally likely.
            float p = Random.value;

            if (p < 0.5f)
                SetCurrentExpression(ExpressionName.Sad1, holdForSeconds);
            else
                SetCurrentExpression(ExpressionName.Sad2, holdForSeconds);
        }

        public void SetRandomAngryExpression(float holdForSeconds = DEFAULT_EXPRESSION_DURATION)
        {
            // Angry is picked about 70% of the time and Grr about 30%.
            float p = Random.value;

            if (p < 0.7f)
                SetCurrentExpression(ExpressionName.Angry, holdForSeconds);
            else
                SetCurrentExpression(ExpressionName.Grr, holdForSeconds);
        }


        public abstract void SetCurrentExpression(string expressionName, float holdForSeconds);

        public abstract void SetCurrentExpression(string expressionName);
    }
}
