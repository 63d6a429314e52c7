/*
 * Tracks which hair and clothes colors the player has unlocked and builds display-sorted color
 * lists from them. The constructor seeds each list with the default IDs, then appends the IDs
 * saved in PlayerProgress, dropping and re-saving any ID that ColorsMap does not know. Unlocking
 * adds the ID in memory and persists it together with a tutorial flag. CustomColorComparer orders
 * colors by HSL, and CustomColorUnlockComparer applies that order to ColorUnlock entries.
 */
using System;

using System.Collections.Generic;

using QuateVia.game;
using QuateVia.player;

using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// Equality and hashing use only prefabID, so two entries with the same ID but different colors
	/// count as equal.
	/// </summary>
	[Serializable]
	public struct ColorUnlock : IEquatable<ColorUnlock>
	{
		public int prefabID;
		public Color color;

		#region Overrides
		public bool Equals( ColorUnlock other )
		{
			return other.prefabID == prefabID;
		}

		public override int GetHashCode()
		{
			return prefabID.GetHashCode();
		}
		#endregion
	}

	public class AvatarColors
	{
		#region Fields
		private PlayerProgress playerProgress;
		private List<int> unlockedHairColors = new List<int>();
		private List<int> unlockedClothesColors = new List<int>();
		/// <summary>
		/// Used by GetColors to sort every returned list.
		/// </summary>
		private CustomColorUnlockComparer customColorComparer = new CustomColorUnlockComparer();
		#endregion


		#region Constructor
		/// <summary>
		/// The defaults are added before the saved IDs, so the defaults always come first in each
		/// list.
		/// </summary>
		public AvatarColors( PlayerProgress playerProgress )
		{
			this.playerProgress = playerProgress;

			// Add default avatar colors...
			foreach( int i in DEFAULT_HAIR_COLOR_IDS )
			{
				unlockedHairColors.Add( i );
			}
			foreach( int i in DEFAULT_CLOTHES_COLOR_IDS )
			{
				unlockedClothesColors.Add( i );
			}

			LoadUnlockedColors( unlockedHairColors, ProgressID.unlockedHairColors );
			LoadUnlockedColors( unlockedClothesColors, ProgressID.unlockedClothesColors );
		}
		#endregion


		#region Static members
		/// <summary>
		/// The constructor seeds these into the unlocked hair list, and IsDefaultColor matches
		/// against them.
		/// </summary>
		public static readonly int[] DEFAULT_HAIR_COLOR_IDS = new int[]
		{
			-1502751873,
			416910926,
			386249759
		};

		public static readonly int[] DEFAULT_CLOTHES_COLOR_IDS = new int[]
		{
			-1140426064,
			-1449440961,
			574837557
		};

		/// <summary>
		/// The eye color never changes
		/// </summary>
		public static readonly int DEFAULT_EYE_COLOR_ID = -269896875;
		#endregion


		#region Methods and properties
		public int UnlockedColorsCount
		{
			get { return unlockedClothesColors.Count + unlockedHairColors.Count; }
		}
		public int UnlockedNonDefaultColorsCount
		{
			get { return Mathf.Max( 0, UnlockedColorsCount - DEFAULT_CLOTHES_COLOR_IDS.Length - DEFAULT_CLOTHES_COLOR_IDS.Length ); }
		}

		/// <summary>
		/// Appends every saved ID that ColorsMap knows to unlocks. Because the loop walks
		/// backwards, the saved IDs are appended in reverse order. Unknown IDs are collected, and
		/// after the loop a copy of the saved list without them is written back, so the next load
		/// no longer sees them. A missing setting leaves unlocks unchanged.
		/// </summary>
		private void LoadUnlockedColors( List<int> unlocks, ProgressID progressID )
		{
			var saved = playerProgress.GetSetting<List<int>>( progressID, null );
			bool updateProgress = false;
			List<int> updatedList = null;

			if( saved != null )
			{
				for( int i = saved.Count - 1; i >= 0; i-- )
				{
					int itemID = saved[ i ];
					if( ColorsMap.Instance.ColorExists( itemID ) )
					{
						unlocks.Add( itemID );
					}
					else
					{
						Debug.LogError( "Could not find color by ID " + itemID );
						updateProgress = true;
						if( updatedList == null )
						{
							updatedList = new List<int>();
						}
						updatedList.Add( itemID );
					}
				}

				if( updateProgress )
				{
					Debug.LogWarning( "Updated " + progressID + " due to erroneous IDs" );
					// List.Remove drops only the first occurrence of a value. An invalid ID that
					// was saved twice was also collected twice, so both copies are removed.
					List<int> valid = new List<int>( saved );
					for( int i = 0; i < updatedList.Count; i++ )
					{
						valid.Remove( updatedList[ i ] );
					}
					playerProgress.SetSetting( progressID, valid, DataChangeImportance.Normal );
					updateProgress = false;
				}
			}
		}

		/// <summary>
		/// Returns a new list with the hair IDs first and the clothes IDs after them. Callers can
		/// change it without affecting this object.
		/// </summary>
		public List<int> GetUnlockedColorIDs()
		{
			List<int> result = new List<int>( unlockedHairColors.Count + unlockedClothesColors.Count );
			result.AddRange( unlockedHairColors );
			result.AddRange( unlockedClothesColors );
			return result;
		}

		/// <summary>
		/// The check also covers the default IDs, so a default is never saved again. The ID goes
		/// into memory first, then the tutorial flag is saved, then the ID is persisted.
		/// </summary>
		public void UnlockHairColor( int prefabID )
		{
			if( IsHairColorUnlocked( prefabID ) )
			{
				Debug.LogWarning( "Hair color ID " + prefabID + " already unlocked" );
				return;
			}

			unlockedHairColors.Add( prefabID );

			playerProgress.AddToList( ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, persistent: true );
			playerProgress.AddToList( ProgressID.unlockedHairColors, prefabID, persistent: true );
			Debug.Log( "Unlocked hair color ID " + prefabID );
		}

		public void UnlockClothesColor( int prefabID )
		{
			if( IsClothesColorUnlocked( prefabID ) )
			{
				Debug.LogWarning( "Clothes color  ID" + prefabID + " already unlocked" );
				return;
			}

			unlockedClothesColors.Add( prefabID );

			playerProgress.AddToList( ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, persistent: true );
			playerProgress.AddToList( ProgressID.unlockedClothesColors, prefabID, persistent: true );
			Debug.Log( "Unlocked clothes color ID " + prefabID );
		}

		public bool IsHairColorUnlocked( int prefabID )
		{
			return unlockedHairColors.Contains( prefabID );
		}

		public bool IsClothesColorUnlocked( int prefabID )
		{
			return unlockedClothesColors.Contains( prefabID );
		}

		/// <summary>
		/// Falls back to defaultPrefabID (0 unless given) when ColorsMap does not know prefabID.
		/// The fallback is passed on without checking it.
		/// </summary>
		public static Color GetColor( int prefabID, int defaultPrefabID = 0 )
		{
			if( ColorsMap.Instance.ColorExists( prefabID ) )
			{
				return ColorsMap.Instance.GetColor( prefabID );
			}
			else
			{
				return ColorsMap.Instance.GetColor( defaultPrefabID );
			}
		}

		public List<ColorUnlock> GetHairColors()
		{
			return GetColors( unlockedHairColors );
		}

		public List<ColorUnlock> GetClothesColors()
		{
			return GetColors( unlockedClothesColors );
		}

		/// <summary>
		/// Builds one ColorUnlock per ID. If building one entry throws, the exception is logged and
		/// only that entry is skipped. The result is sorted by HSL, so callers get display order
		/// rather than unlock order.
		/// </summary>
		private List<ColorUnlock> GetColors( List<int> colorsPrefabIDList )
		{
			List<ColorUnlock> result = new List<ColorUnlock>( colorsPrefabIDList.Count );

			for( int i = 0; i < colorsPrefabIDList.Count; i++ )
			{
				try
				{
					ColorUnlock color = new ColorUnlock
					{
						prefabID = colorsPrefabIDList[ i ],
						color = GetColor( colorsPrefabIDList[ i ], 0 )
					};
					result.Add( color );
				}
				catch( Exception e )
				{
					Debug.LogException( e );
				}
			}

			result.Sort( customColorComparer );

			return result;
		}

		internal static ColorUnlock GetColorUnlock( int prefabID, int defaultPrefabID = 0 )
		{
			return new ColorUnlock { prefabID = prefabID, color = GetColor( prefabID, defaultPrefabID ) };
		}

		/// <summary>
		/// Returns true for any default hair, clothes or eye ID, found by a linear scan of the
		/// default arrays.
		/// </summary>
		internal static bool IsDefaultColor( int colorID )
		{
			for( int i = 0; i < DEFAULT_HAIR_COLOR_IDS.Length; i++ )
			{
				if( DEFAULT_HAIR_COLOR_IDS[ i ] == colorID )
				{
					return true;
				}
			}

			for( int i = 0; i < DEFAULT_CLOTHES_COLOR_IDS.Length; i++ )
			{
				if( DEFAULT_CLOTHES_COLOR_IDS[ i ] == colorID )
				{
					return true;
				}
			}

			if( colorID == DEFAULT_EYE_COLOR_ID )
			{
				return true;
			}

			return false;
		}
		#endregion
	}

	internal class CustomColorUnlockComparer : IComparer<ColorUnlock>
	{
		#region Constructor
		public CustomColorUnlockComparer() { }
		#endregion

		#region Methods and properties
		public int Compare( ColorUnlock u1, ColorUnlock u2 )
		{
			return CustomColorComparer.CompareMethod( u1.color, u2.color );
		}
		#endregion
	}

	public class CustomColorComparer : IComparer<Color>
	{
		#region Constructor
		public CustomColorComparer() { }
		#endregion

		#region Methods and properties
		public int Compare( Color x, Color y )
		{
			return CompareMethod( x, y );
		}

		/// <summary>
		/// Grays (saturation 0) sort before colored ones, and grays go from lightest to darkest.
		/// Colors go by ascending hue. Hues within 0.001 of each other count as equal and are
		/// ordered by lightness, lighter first. If the lightness also matches within 0.0001, the
		/// more saturated color comes first. For example, white comes before black, and any gray
		/// comes before any saturated color.
		/// </summary>
		public static int CompareMethod( Color x, Color y )
		{
			float xh, xs, xl, yh, ys, yl;
			x.ToHSL( out xh, out xs, out xl );
			y.ToHSL( out yh, out ys, out yl );

			if( xs <= 0f && ys <= 0f )
			{
				// Both colors are pure gray, return brightness
				return yl.CompareTo( xl );
			}
			else if( xs <= 0f && ys > 0f )
			{
				return -1;
			}
			else if( ys <= 0f && xs > 0f )
			{
				return 1;
			}

			if( Mathf.Abs( xh - yh ) > 0.001f )
			{
				return xh.CompareTo( yh );
			}
			else if( Mathf.Abs( xl - yl ) > 0.0001f )
			{
				return yl.CompareTo( xl );
			}
			else
			{
				return ys.CompareTo( xs );
			}
		}
		#endregion
	}
}
