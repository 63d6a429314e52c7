/*
 * Asset holding the materials for the new avatar model. ApplyMaterials makes one copy of the skin
 * material per call and returns it through skinMat. It assigns that copy to every head, ear and
 * the body, while the eyes and brows get the shared eye and brow materials.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	[CreateAssetMenu( menuName = ( "Avatar/New avatar resources" ) )]
	public class NewAvatarResources : BaseAvatarResources
	{
		#region Data
		[Header( "New avatar" )]
		public Material skinMaterial;
		public Material eyeMaterial;
		public Material mouthMaterial;
		public Material browMaterial;

		public Mesh headColliderMesh;
		#endregion


		#region Methods
		public void ApplyMaterials( GameObject avatarModel, out Material skinMat )
		{
			// Because this is a copy, changes to it affect only this avatar, not the asset or
			// other avatars.
			skinMat = GameObject.Instantiate( skinMaterial );

			var customization = avatarModel.GetComponentInChildren<NewAvatarCustomization>();

			Renderer renderer = null;

			foreach( var head in customization.heads )
			{
				renderer = head.GetComponent<Renderer>();

				// Each head renderer needs at least two material slots: skin goes in slot 0 and
				// mouth in slot 1. The edited array only takes effect once it is assigned back.
				var materials = renderer.sharedMaterials;
				materials[ 0 ] = skinMat;
				materials[ 1 ] = mouthMaterial;
				renderer.sharedMaterials = materials;
			}

			foreach( var eye in customization.eyes )
			{
				renderer = eye.GetComponent<Renderer>();
				renderer.sharedMaterial = eyeMaterial;
			}

			foreach( var ear in customization.ears )
			{
				renderer = ear.GetComponent<Renderer>();
				renderer.sharedMaterial = skinMat;
			}

			foreach( var brow in customization.brows )
			{
				renderer = brow.GetComponent<Renderer>();
				renderer.sharedMaterial = browMaterial;
			}

			// Set body material
			customization.body.GetComponent<Renderer>().sharedMaterial = skinMat;
		}
		#endregion
	}
}
