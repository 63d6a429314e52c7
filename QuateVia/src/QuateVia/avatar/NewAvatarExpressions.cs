/*
 * Animates facial expressions by blending blend shape weights on a head mesh and an eyebrow mesh.
 * Setting CurrentExpression loads the target weights from AvatarExpressionsData, saves the current
 * weights as the starting point and restarts the transition. LateUpdate then SmoothSteps from
 * start to target over expressionTransitionTime, writes the weights to both meshes scaled by
 * ExpressionScale, and counts down the hold time, after which the face returns to neutral.
 * SetupSkins must run, from Awake or a caller, before LateUpdate, because it allocates the weight
 * arrays.
 */
using UnityEngine;

using Candlelight;

namespace QuateVia.avatar
{
	public class NewAvatarExpressions : BaseAvatarExpressions
	{
		#region Data
		[SerializeField]
		private SkinnedMeshRenderer headMesh;
		[SerializeField]
		private SkinnedMeshRenderer eyeBrowMesh;

		/// <summary>
		/// Index 0 is the head and index 1 is the eyebrow mesh. UpdateSkins uses this order to
		/// choose each mesh's blend shape offset.
		/// </summary>
		private SkinnedMeshRenderer[] skins;

		[Space]
		[SerializeField]
		private AvatarExpressionsData expressionsData;

		public float minExpressionDuration;
		public float expressionTransitionTime = 0.25f;

		private string _currentExpression;
		/// <summary>
		/// Three parallel arrays with one slot per expression shape. The previous array is where
		/// the blend started, the target array is where it ends, and the current array is what the
		/// meshes show.
		/// </summary>
		private float[] currentShapeValues;
		private float[] targetShapeValues;
		private float[] previousShapeValues;

		/// <summary>
		/// The blend runs while transitionTime is below transitionDuration.
		/// </summary>
		private float transitionTime;
		private float transitionDuration;
		/// <summary>
		/// Seconds left before the expression resets to neutral.
		/// </summary>
		private float expressionTime;

		[SerializeField]
		[PropertyBackingField( "ExpressionScale", typeof( RangeAttribute ), 0f, 1f )]
		private float _expressionScale = 1f;
		public float ExpressionScale
		{
			get { return _expressionScale; }
			set { _expressionScale = Mathf.Clamp01( value ); }
		}

		public string CurrentExpression
		{
			get { return _currentExpression; }
			set
			{
				// A null, empty or unknown name zeroes the targets, so the face blends to neutral.
				// Without expressionsData the targets stay as they are, but the transition still
				// restarts.
				_currentExpression = value;
				if( expressionsData != null )
				{
					expressionsData.GetBlendShapeValues( value, ref targetShapeValues );
					for( int a = 0; a < previousShapeValues.Length; a++ )
					{
						previousShapeValues[ a ] = currentShapeValues[ a ];
					}
				}
				transitionTime = 0f;
				// The 0.01 floor keeps LateUpdate from dividing by zero when the transition time
				// is 0.
				transitionDuration = Mathf.Max( 0.01f, expressionTransitionTime );
			}
		}
		#endregion


		#region Methods
		/// <summary>
		/// Empty names start no timer, and neither does any name while holdExpression is set. For
		/// example, with minExpressionDuration 2 and holdForSeconds 1, the expression is held for 2
		/// seconds.
		/// </summary>
		public override void SetCurrentExpression( string expressionName, float holdForSeconds )
		{
			CurrentExpression = expressionName;

			// Set expression duration
			if( holdExpression == false && string.IsNullOrEmpty( expressionName ) == false )
			{
				expressionTime = Mathf.Max( minExpressionDuration, holdForSeconds );
			}
		}

		public override void SetCurrentExpression( string expressionName )
		{
			SetCurrentExpression( expressionName, BaseAvatarExpressions.DEFAULT_EXPRESSION_DURATION );
		}

		[ContextMenu( "Set random expression" )]
		public void SetRandomExpression()
		{
			SetCurrentExpression( expressionsData.GetRandomExpressionName(), BaseAvatarExpressions.DEFAULT_EXPRESSION_DURATION );
		}

		private void Awake()
		{
			// With a mesh missing, the component stays disabled until SetupSkins is called with
			// both renderers.
			if( headMesh == null || eyeBrowMesh == null )
			{
				// We need both skins to be set
				enabled = false;
				return;
			}

			SetupSkins( headMesh, eyeBrowMesh );
		}

		private void Start()
		{
			// A Happiness value of at least 0.5 starts with a smile, and at most -0.5 starts sad.
			// Values in between stay neutral.
			if( Happiness >= 0.5f )
			{
				SetCurrentExpression( ExpressionName.Smile );
			}
			else if( Happiness <= -0.5f )
			{
				SetCurrentExpression( ExpressionName.Sad );
			}
		}

		public void SetupSkins( SkinnedMeshRenderer headRenderer, SkinnedMeshRenderer eyeBrowRenderer )
		{
			if( headRenderer == null || eyeBrowRenderer == null )
			{
				throw new System.ArgumentNullException( "Head and/or eye brow renderer is null!" );
			}

			headMesh = headRenderer;
			eyeBrowMesh = eyeBrowRenderer;

			skins = new SkinnedMeshRenderer[] { headMesh, eyeBrowMesh };

			// One BlendShape member is left out, which matches the value-minus-one slots in
			// AvatarExpressionsData. For example, 13 members give the 12 slots that UpdateSkins
			// writes.
			int count = System.Enum.GetValues( typeof( BlendShape ) ).Length - 1;

			currentShapeValues = new float[ count ];
			targetShapeValues = new float[ count ];
			previousShapeValues = new float[ count ];

			// Re-enables the component, which Awake may have disabled.
			enabled = true;
		}

		private void UpdateSkins()
		{
			// Turns 0 to 1 values into blend shape weights. For example, 0.5 at scale 1 gives 50.
			float mult = 100f * ExpressionScale;
			for( int i = 0; i < skins.Length; i++ )
			{
				var skin = skins[ i ];
				if( skin != null )
				{
					// The head uses blend shape indices 1 to 12 and the eyebrow mesh uses 0 to 11,
					// and both read the same 12 slots.
					int skinStart = i > 0 ? -1 : 0;
					skin.SetBlendShapeWeight( 1 + skinStart, currentShapeValues[ 0 ] * mult );
					skin.SetBlendShapeWeight( 2 + skinStart, currentShapeValues[ 1 ] * mult );
					skin.SetBlendShapeWeight( 3 + skinStart, currentShapeValues[ 2 ] * mult );
					skin.SetBlendShapeWeight( 4 + skinStart, currentShapeValues[ 3 ] * mult );
					skin.SetBlendShapeWeight( 5 + skinStart, currentShapeValues[ 4 ] * mult );
					skin.SetBlendShapeWeight( 6 + skinStart, currentShapeValues[ 5 ] * mult );
					skin.SetBlendShapeWeight( 7 + skinStart, currentShapeValues[ 6 ] * mult );
					skin.SetBlendShapeWeight( 8 + skinStart, currentShapeValues[ 7 ] * mult );
					skin.SetBlendShapeWeight( 9 + skinStart, currentShapeValues[ 8 ] * mult );
					skin.SetBlendShapeWeight( 10 + skinStart, currentShapeValues[ 9 ] * mult );
					skin.SetBlendShapeWeight( 11 + skinStart, currentShapeValues[ 10 ] * mult );
					skin.SetBlendShapeWeight( 12 + skinStart, currentShapeValues[ 11 ] * mult );
				}
			}
		}

		private void LateUpdate()
		{
			// Mathf.SmoothStep clamps progress to 1. With a duration of 0.25 and frames of 0.1
			// seconds, progress runs 0.4, 0.8, then 1.2, which lands exactly on the target.
			if( transitionTime < transitionDuration )
			{
				transitionTime += Time.deltaTime;
				float progress = transitionTime / transitionDuration;
				for( int a = 0; a < currentShapeValues.Length; a++ )
				{
					currentShapeValues[ a ] = Mathf.SmoothStep( previousShapeValues[ a ], targetShapeValues[ a ], progress );
				}
			}

			// Weights are written every frame, including after the blend has finished.
			UpdateSkins();

			// When the countdown reaches zero, setting CurrentExpression to null starts a blend
			// back to neutral. While holdExpression is set, the countdown pauses.
			if( holdExpression == false && expressionTime > 0f )
			{
				expressionTime -= Time.deltaTime;
				if( expressionTime <= 0f )
				{
					CurrentExpression = null;
				}
			}
		}
		#endregion
	}
}
