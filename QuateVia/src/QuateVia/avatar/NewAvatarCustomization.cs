/*
 * Holds the selectable head, brow and ear variants of the avatar and shows one of each by index.
 * Each Activate method turns on the matching entry, turns off the rest and remembers the index for
 * the matching getter. The Hide methods turn a whole list off and leave the remembered index
 * unchanged. NewAvatarResources reads the part lists and the body to assign materials.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Playables;

namespace QuateVia.avatar
{
	/// <summary>
	/// Class for configuring and customizing the avatar.
	/// </summary>
	public class NewAvatarCustomization : MonoBehaviour
	{
		#region Data
		public List<GameObject> heads;
		public List<GameObject> brows;
		public List<GameObject> ears;
		public List<GameObject> eyes;

		[Space]
		public GameObject body;

		[Space]
		public PlayableAsset levelBookOpenSequence;
		public PlayableAsset levelBookCloseSequence;
		public Transform levelBook;
		#endregion


		#region Fields
		/// <summary>
		/// The indices start at 0, so before any Activate call the getters return the first entry
		/// of each list.
		/// </summary>
		private int activeHeadIndex;
		private int activeBrowsIndex;
		private int activeEarsIndex;
		#endregion


		#region Methods and properties
		/// <summary>
		/// An index outside the list hides every head, and that index is still stored.
		/// </summary>
		public void ActivateHead( int index )
		{
			for( int a = 0; a < heads.Count; a++ )
			{
				heads[ a ].SetActive( a == index );
			}

			activeHeadIndex = index;
		}

		public GameObject GetActiveHead()
		{
			return heads[ activeHeadIndex ];
		}

		/// <summary>
		/// Returns a limit for the active head index. For example, index 4 gives 12.5, 3 and 5 give
		/// 15, and 0, 2 or any other index gives 25.
		/// </summary>
		public float GetEyeVerticalLimit()
		{
			switch( activeHeadIndex )
			{
				case 1: return 20f;
				case 3:
				case 5: return 15f;
				case 4: return 12.5f;
				case 0:
				case 2:
				default: return 25f;
			}
		}

		public void ActivateBrows( int index )
		{
			for( int a = 0; a < brows.Count; a++ )
			{
				brows[ a ].SetActive( a == index );
			}

			activeBrowsIndex = index;
		}

		public GameObject GetActiveBrows()
		{
			return brows[ activeBrowsIndex ];
		}

		public void ActivateEars( int index )
		{
			for( int a = 0; a < ears.Count; a++ )
			{
				ears[ a ].SetActive( a == index );
			}

			activeEarsIndex = index;
		}

		public GameObject GetActiveEars()
		{
			return ears[ activeEarsIndex ];
		}

		/// <summary>
		/// Leaves activeHeadIndex unchanged, so GetActiveHead still returns the last activated
		/// head.
		/// </summary>
		public void HideHeads()
		{
			foreach( var head in heads )
			{
				head.SetActive( false );
			}
		}

		public void HideEars()
		{
			foreach( var ear in ears )
			{
				ear.SetActive( false );
			}
		}

		public void HideBrows()
		{
			foreach( var brow in brows )
			{
				brow.SetActive( false );
			}
		}
		#endregion
	}
}
