/*
 * Asset that holds named facial expressions, each a list of blend shape weights between 0 and 1.
 * GetBlendShapeValues fills an array owned by the caller, with one slot per BlendShape value minus
 * one. It zeroes the array first, so any shape an expression doesn't list ends up at zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuateVia.avatar
{
	[CreateAssetMenu( menuName = "Avatar/Avatar expressions data" )]
	public class AvatarExpressionsData : ScriptableObject
	{
		#region Public data
		public List<ExpressionData> expressions;
		#endregion


		#region Structs
		[System.Serializable]
		public struct BlendShapeValue
		{
			public BlendShape shape;
			[Range( 0f, 1f )]
			public float value;
		}

		[System.Serializable]
		public struct ExpressionData
		{
			public string expression;
			public List<BlendShapeValue> shapeValues;
		}
		#endregion


		#region Methods
		/// <summary>
		/// Indexing an empty list throws. The integer Random.Range excludes its upper bound, so
		/// every entry can be picked.
		/// </summary>
		internal string GetRandomExpressionName()
		{
			return expressions[ Random.Range( 0, expressions.Count ) ].expression;
		}

		/// <summary>
		/// Returns true when the expression is found, and also for a null or empty name, which
		/// leaves all slots at zero (neutral). Returns false otherwise, with a warning when
		/// needToExist is set. Names match ignoring case, and the first match wins. An unknown name
		/// still leaves the array zeroed.
		/// </summary>
		internal bool GetBlendShapeValues( string expressionName, ref float[] targetShapeValues, bool needToExist = true )
		{
			// Set all blend shapes to zero first so that we can use just the values we need...
			for( int a = 0; a < targetShapeValues.Length; a++ )
			{
				targetShapeValues[ a ] = 0f;
			}

			if( string.IsNullOrEmpty( expressionName ) )
			{
				return true;
			}

			foreach( ExpressionData data in expressions )
			{
				if( data.expression.EqualsIgnoreCase( expressionName ) )
				{
					if( data.shapeValues != null && data.shapeValues.Count > 0 )
					{
						foreach( BlendShapeValue shapeValue in data.shapeValues )
						{
							// A shape with enum value n writes slot n - 1. For example, a shape
							// with value 1 fills slot 0.
							targetShapeValues[ (int)shapeValue.shape - 1 ] = shapeValue.value;
						}
					}

					return true;
				}
			}

			if( needToExist )
			{
				Debug.LogWarning( "Didn't find avatar expression named '" + expressionName + "'.." );
			}

			return false;
		}
		#endregion
	}
}
