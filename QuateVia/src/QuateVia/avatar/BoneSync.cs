/*
 * Rebinds a skinned mesh to another skinned mesh's skeleton by matching bone names, so the mesh
 * deforms with the target's bones. The component does this once, on its first OnEnable, using the
 * renderer found in Awake. It can then destroy its own armature, which the rebind leaves unused.
 * PerformBoneSync is static, so other code can call it directly.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

namespace QuateVia.avatar
{
	public class BoneSync : MonoBehaviour
	{
		#region Data
		public SkinnedMeshRenderer targetSkinnedMesh;

		[SerializeField]
		[Tooltip( "If true, the child Armature-hierarchy on this game object will be destroyed. It's unneeded after the bone switch." )]
		private bool destroyArmature = true;
		#endregion


		#region Fields
		private SkinnedMeshRenderer ownRenderer;
		/// <summary>
		/// Shared by every call and emptied at the end of each one, so it holds nothing between
		/// calls.
		/// </summary>
		private static Dictionary<string, Transform> boneMap;
		private bool synced;
		#endregion


		#region Methods
		private void Awake()
		{
			ownRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		}

		private void OnEnable()
		{
			// The flag makes later re-enables skip the sync, so it runs only once per component.
			if( synced == false )
			{
				PerformBoneSync( gameObject, ownRenderer, targetSkinnedMesh, destroyArmature );
				synced = true;
			}
		}

		public static void PerformBoneSync( GameObject sourceObject, SkinnedMeshRenderer sourceRenderer, SkinnedMeshRenderer targetSkinnedMesh, bool destroyArmature = true )
		{
			// A missing object or renderer makes the call return silently, without changing
			// anything.
			if( sourceObject == null || targetSkinnedMesh == null || sourceRenderer == null )
			{
				return;
			}

			if( boneMap == null )
			{
				boneMap = new Dictionary<string, Transform>();
			}

			// Map bones of parent to empty set.
			Transform[] targetBones = targetSkinnedMesh.bones;
			foreach( var bone in targetBones )
			{
				// If two target bones share a name, the later one overwrites the earlier one in
				// the map.
				boneMap[ bone.name ] = bone;
			}

			// Replace bones to match the final mesh.
			Transform[] bones = sourceRenderer.bones;
			for( int i = 0; i < bones.Length; ++i )
			{
				Transform t = bones[ i ];
				// An empty slot stays empty. A bone with no name match keeps its original
				// transform and is logged.
				if( t == null )
				{
					continue;
				}

				Transform newBone = null;
				if( boneMap.TryGetValue( t.name, out newBone ) )
				{
					bones[ i ] = newBone;
				}
				else
				{
					Debug.LogError( "Unable to map bone '" + bones[ i ].name + "' of skinned mesh '" + sourceRenderer.name + "' to the armature in skinned mesh '" + targetSkinnedMesh.name + "'!", sourceObject );
				}
			}

			// Fix root bone
			Transform newRootBone = null;
			if( boneMap.TryGetValue( sourceRenderer.rootBone.name, out newRootBone ) )
			{
				sourceRenderer.rootBone = newRootBone;
			}
			else
			{
				Debug.LogWarning( "Unable to map root bone '" + sourceRenderer.rootBone.name + "'!", sourceObject );
			}

			boneMap.Clear();
			sourceRenderer.bones = bones;

			// We don't need the armature, destroy it
			if( destroyArmature )
			{
				// Only an armature that still has child transforms is destroyed.
				Transform armature = sourceObject.transform.FindApproximateInChildren( "armature" );
				if( armature != null && armature.childCount > 0 )
				{
					UnityEngine.Object.Destroy( armature.gameObject );
				}
			}
		}
		#endregion
	}
}
