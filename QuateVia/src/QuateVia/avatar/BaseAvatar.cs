/*
 * Builds and dresses a character avatar under this GameObject. Awake decides between the legacy
 * model and the new model, instantiates that model and sets up its Animator. It also caches the
 * bones, head, pupils and body parts that items and colors are later attached to. Wearable items
 * are instantiated from prefabs, parented to a bone for their slot and tracked in
 * equippedItemsVisible; wearing one takes off whatever shares or is hidden by its slots and
 * refills empty slots with gender defaults. Skin, clothes, hair and eye colors come from the
 * avatarCustomization profile and are written into renderer materials, and a worn hat is placed by
 * raycasting against the hair and head. While the component is disabled, gender, item and color
 * refreshes are only recorded in updated and replayed by OnEnable.
 */
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.player;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace QuateVia.avatar
{
	/// <summary>
	/// SelectionBase makes a Scene-view click on any part of the spawned model select this object
	/// instead of the child mesh.
	/// </summary>
	[SelectionBase]
	public abstract class BaseAvatar : MonoBehaviour
	{
		/// <summary>
		/// Signature of the gender and color change events on avatarCustomization; Awake subscribes
		/// UpdateGender and UpdateColors to them and OnDestroy removes them.
		/// </summary>
		public delegate void AvatarChangedListener(bool updateColors);

		/// <summary>
		/// Called with the item and true on equip, or false on removal, and only for changes made
		/// with saveToProfile set.
		/// </summary>
		public delegate void ItemEquipListener(WearableItem item, bool equipped);

		public enum Morphs
		{
			EyesClosed,
			MouthOpen,
			Happy,
			Sad,
			Angry,
			Girl
		}

		/// <summary>
		/// ChooseAvatarModelToUse replaces Automatic with the GameSettings choice, so after Awake
		/// the field holds LegacyAvatar or NewAvatar.
		/// </summary>
		public enum AvatarModelType
		{
			Automatic,
			LegacyAvatar,
			NewAvatar
		}

		/// <summary>
		/// Bits recording which refresh is still pending while the component is disabled; Colors is
		/// 3, the union of Gender and Items, so a test for either of those bits also matches it.
		/// </summary>
		[Flags]
		protected enum UpdateType
		{
			None = 0,
			Gender = 1,
			Items = 2,
			Colors = 3
		}

		/// <summary>
		/// Read and possibly rewritten during Awake; IsNewAvatarModel and every model-specific
		/// branch test this field, and the bones cached in Awake belong to the chosen model, so it
		/// must not change afterwards.
		/// </summary>
		[Tooltip("Avatar model to instantiate: old legacy avatar or the new avatar. Automatic uses GameSettings to decide.")]
		[SerializeField]
		protected AvatarModelType avatarModelType;

		/// <summary>
		/// The instantiated model, a child of this transform; all bone and body-part lookups search
		/// beneath it.
		/// </summary>
		private GameObject modelInstance;

		/// <summary>
		/// Assigned to the Animator in Awake for both models; the new model uses the override below
		/// instead when one is set.
		/// </summary>
		[Header("Animator controllers")]
		[SerializeField]
		[FormerlySerializedAs("animationController")]
		protected RuntimeAnimatorController animatorController;

		[SerializeField]
		[Tooltip("Override animator controller for the new avatar, if needed. Uses the default controller above if not set.")]
		protected RuntimeAnimatorController newAnimControllerOverride;

		/// <summary>
		/// Prefabs queued for wearing; SetupItems puts the profile's items at the front, and
		/// WearPendingItems wears the list in order and then empties it.
		/// </summary>
		[Header("Wearable Items")]
		public List<GameObject> itemsToWear;

		/// <summary>
		/// A profile item is skipped when every bit of its slot is in this mask; when the mask is
		/// not none, a prefab without a WearableItem is skipped as well.
		/// </summary>
		[BitMask]
		public AvatarSlot forbiddenSlots;

		/// <summary>
		/// Every AvatarSlot value, cached in Awake for the slot loops in WearItem and
		/// ClearEquippedItems.
		/// </summary>
		protected AvatarSlot[] avatarSlotValues;

		/// <summary>
		/// Scratch list for WearItem, filled while the dictionary is enumerated and emptied after
		/// the removals, because entries can't be removed during that enumeration.
		/// </summary>
		private List<AvatarSlot> removeSlots;

		/// <summary>
		/// Worn item per slot, keyed by the item's own slot; WearItem adds entries, and UnWearItem
		/// removes them and destroys their GameObject.
		/// </summary>
		protected Dictionary<AvatarSlot, WearableItem> equippedItemsVisible = new Dictionary<AvatarSlot, WearableItem>(new AvatarSlotComparer());

		/// <summary>
		/// Bones and parts found in Awake under names that differ between the two models; GetBone
		/// and GetMirrorBone parent items to these.
		/// </summary>
		private GameObject headBone;

		private GameObject hipBone;

		private GameObject leftHandBone;

		private GameObject rightHandBone;

		private GameObject rightFootBone;

		private GameObject leftFootBone;

		private GameObject leftPupil;

		private GameObject rightPupil;

		/// <summary>
		/// feetModel and handsModel are set only for the legacy model and bodyModel only for the
		/// new one; the other model leaves them null.
		/// </summary>
		private GameObject headModel;

		private GameObject feetModel;

		private GameObject handsModel;

		private GameObject bodyModel;

		/// <summary>
		/// Pending refresh bits, set by the Update methods while the component is disabled and
		/// reset to None when a refresh completes.
		/// </summary>
		protected UpdateType updated;

		/// <summary>
		/// Shared scratch list reused by LoadMeshRenderers, GetBounds, WearItem and SetItemColors;
		/// each use overwrites its contents, so a list passed down may be changed by the method it
		/// is passed to.
		/// </summary>
		private List<Renderer> renderers = new List<Renderer>();

		/// <summary>
		/// Convex MeshCollider that SetHeadItemPosition adds to the head bone on first use; it
		/// stays disabled outside that method's raycast.
		/// </summary>
		private Collider headCollider;

		/// <summary>
		/// Collider of the worn hair item, set when hair is worn and cleared when the hair slot is
		/// emptied.
		/// </summary>
		private Collider hairCollider;

		/// <summary>
		/// Added to this GameObject the first time a hat with a ClipMesh has to clip hair, then
		/// reused.
		/// </summary>
		private HairClipper hairClipper;

		/// <summary>
		/// Source of gender, colors, head parts and equipped item IDs; Awake dereferences it, so it
		/// must already be assigned when Awake runs.
		/// </summary>
		protected IAvatarCustomization avatarCustomization;

		/// <summary>
		/// Found under the new model only and null for the legacy model; SetHeadActive,
		/// GetHeadModel and UpdateHairColor check it for null.
		/// </summary>
		protected NewAvatarCustomization newAvatarCustomization;

		protected ItemEquipListener itemEquipListener;

		private Animator animator;

		/// <summary>
		/// Loaded in ChooseAvatarModelToUse and cast to NewAvatarResources or LegacyAvatarResources
		/// to match avatarModelType.
		/// </summary>
		protected BaseAvatarResources avatarResources;

		/// <summary>
		/// Skin material returned by ApplyMaterials for the new model; UpdateSkinColor writes its
		/// colors and OnDestroy destroys it.
		/// </summary>
		protected Material newSkinMaterial;

		/// <summary>
		/// Skin color cards, loaded only for the new model and searched when the profile has no
		/// skin prefab ID.
		/// </summary>
		private List<ColorCardInfo> skinColors;

		public bool IsNewAvatarModel => avatarModelType == AvatarModelType.NewAvatar;

		public GameObject ModelInstance => modelInstance;

		/// <summary>
		/// Resolves the model type first, then spawns the model on this object's layer with a zero
		/// local offset and the prefab's own scale, and sets up the Animator before the
		/// model-specific setup runs.
		/// </summary>
		protected virtual void Awake()
		{
			avatarSlotValues = Enum.GetValues(typeof(AvatarSlot)) as AvatarSlot[];
			removeSlots = new List<AvatarSlot>();
			avatarResources = ChooseAvatarModelToUse();
			modelInstance = UnityEngine.Object.Instantiate(avatarResources.modelPrefab);
			modelInstance.name = "AvatarModel";
			modelInstance.SetLayerRecursively(base.gameObject.layer);
			modelInstance.transform.parent = base.transform;
			modelInstance.transform.localScale = avatarResources.modelPrefab.transform.localScale;
			modelInstance.transform.localPosition = Vector3.zero;
			modelInstance.transform.localRotation = Quaternion.identity;
			// An Animator is added if the prefab has none; with root motion off, animations don't
			// move the model transform.
			animator = modelInstance.GetComponent<Animator>();
			if (animator == null)
			{
				animator = modelInstance.AddComponent<Animator>();
			}
			animator.runtimeAnimatorController = animatorController;
			animator.avatar = avatarResources.animatorAvatar;
			animator.applyRootMotion = false;
			// With CullUpdateTransforms, the bones stop updating while none of the avatar's
			// renderers is visible.
			animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
			if (avatarModelType == AvatarModelType.NewAvatar)
			{
				if (newAnimControllerOverride != null)
				{
					animator.runtimeAnimatorController = newAnimControllerOverride;
				}
				skinColors = (List<ColorCardInfo>)ColorsMap.Instance.GetColors(ColorUnlockType.Skin, true);
				NewAvatarResources newAvatarResources = (NewAvatarResources)avatarResources;
				// The out parameter hands back the skin material that UpdateSkinColor recolors and
				// OnDestroy destroys.
				newAvatarResources.ApplyMaterials(modelInstance, out newSkinMaterial);
				NewAvatarCustomization newAvatarCustomization = modelInstance.GetComponentInChildren<NewAvatarCustomization>();
				this.newAvatarCustomization = newAvatarCustomization;
				int headIndex = (int)avatarCustomization.HeadModel;
				int earsIndex = (int)avatarCustomization.EarsModel;
				int browsIndex = (int)avatarCustomization.EyeBrowsModel;
				// A test player whose three indices are all 0 gets random parts; the int overload
				// of Range excludes its maximum, so head and brows get 0 to 5 and ears get 0 to 4.
				if (PlayerHandler.IsTestPlayerSelected && headIndex == 0 && earsIndex == 0 && browsIndex == 0)
				{
					headIndex = UnityEngine.Random.Range(0, 6);
					earsIndex = UnityEngine.Random.Range(0, 5);
					browsIndex = UnityEngine.Random.Range(0, 6);
					if (Game.IsDebugBuild)
					{
						UnityEngine.Debug.Log("Randomizing test player head..");
					}
				}
				newAvatarCustomization.ActivateHead(headIndex);
				newAvatarCustomization.ActivateEars(earsIndex);
				newAvatarCustomization.ActivateBrows(browsIndex);
				// Only the expression component for the chosen model is kept: the legacy one is
				// removed here and the new one receives the active head and brow meshes, while the
				// legacy branch removes the new one.
				AvatarExpressions legacyExpressions = GetComponent<AvatarExpressions>();
				if (legacyExpressions != null)
				{
					legacyExpressions.enabled = false;
					UnityEngine.Object.DestroyImmediate(legacyExpressions);
				}
				NewAvatarExpressions newExpressions = GetComponent<NewAvatarExpressions>();
				if (newExpressions != null)
				{
					newExpressions.SetupSkins(newAvatarCustomization.GetActiveHead().GetComponent<SkinnedMeshRenderer>(), newAvatarCustomization.GetActiveBrows().GetComponent<SkinnedMeshRenderer>());
				}
				// These names belong to the new model's rig; each lookup must succeed, because
				// .gameObject is read from its result directly.
				headBone = modelInstance.transform.FindTransformInChildren("head").gameObject;
				hipBone = modelInstance.transform.FindTransformInChildren("hip").gameObject;
				headModel = newAvatarCustomization.GetActiveHead();
				bodyModel = newAvatarCustomization.body;
				feetModel = null;
				handsModel = null;
				leftHandBone = modelInstance.transform.FindTransformInChildren("palm.L").gameObject;
				rightHandBone = modelInstance.transform.FindTransformInChildren("palm.R").gameObject;
				leftFootBone = modelInstance.transform.FindTransformInChildren("foot.L").gameObject;
				rightFootBone = modelInstance.transform.FindTransformInChildren("foot.R").gameObject;
				leftPupil = newAvatarCustomization.eyes[0];
				rightPupil = newAvatarCustomization.eyes[1];
				EyeFollower newModelEyeFollower = GetComponent<EyeFollower>();
				// The limit is replaced only when the follower already has a positive one, so a
				// limit of 0 set on the component is kept.
				if (newModelEyeFollower != null && newModelEyeFollower.eyeVerticalLimit > 0f)
				{
					newModelEyeFollower.eyeVerticalLimit = newAvatarCustomization.GetEyeVerticalLimit();
				}
			}
			else if (avatarModelType == AvatarModelType.LegacyAvatar)
			{
				headBone = modelInstance.transform.FindTransformInChildren("Head").gameObject;
				hipBone = modelInstance.transform.FindTransformInChildren("Root").gameObject;
				headModel = modelInstance.transform.FindTransformInChildren("HeadModel").gameObject;
				feetModel = modelInstance.transform.FindTransformInChildren("Feet").gameObject;
				handsModel = modelInstance.transform.FindTransformInChildren("Hands").gameObject;
				bodyModel = null;
				leftHandBone = modelInstance.transform.FindTransformInChildren("LeftHandIndex2").gameObject;
				rightHandBone = modelInstance.transform.FindTransformInChildren("RightHandIndex2").gameObject;
				leftFootBone = modelInstance.transform.FindTransformInChildren("LeftFoot").gameObject;
				rightFootBone = modelInstance.transform.FindTransformInChildren("RightFoot").gameObject;
				leftPupil = modelInstance.transform.FindTransformInChildren("left_pupil").gameObject;
				rightPupil = modelInstance.transform.FindTransformInChildren("right_pupil").gameObject;
				// The original male mesh is hidden, and the loop below hides every direct child
				// except Root and HeadModel; WearItem switches the default cloth meshes back on
				// through GetClothModel.
				GameObject originalMaleModel = modelInstance.transform.FindTransformInChildren("MicroMaleOriginal").gameObject;
				originalMaleModel.SetActive(value: false);
				// Both pupils get the legacy pupil material and neither casts nor receives
				// shadows.
				Renderer pupilRenderer = leftPupil.GetComponent<Renderer>();
				pupilRenderer.material = ((LegacyAvatarResources)avatarResources).pupilMaterial;
				pupilRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				pupilRenderer.receiveShadows = false;
				pupilRenderer = rightPupil.GetComponent<Renderer>();
				pupilRenderer.material = ((LegacyAvatarResources)avatarResources).pupilMaterial;
				pupilRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				pupilRenderer.receiveShadows = false;
				for (int i = 0; i < modelInstance.transform.childCount; i++)
				{
					GameObject child = modelInstance.transform.GetChild(i).gameObject;
					if (!(child.name == "Root") && !(child.name == "HeadModel"))
					{
						child.SetActive(value: false);
					}
				}
				// Destroy takes effect at the end of the frame, not immediately.
				GameObject morphTargets = modelInstance.transform.FindTransformInChildren("morphtargets").gameObject;
				UnityEngine.Object.Destroy(morphTargets);
				NewAvatarExpressions newExpressions = GetComponent<NewAvatarExpressions>();
				if (newExpressions != null)
				{
					UnityEngine.Object.DestroyImmediate(newExpressions);
				}
			}
			// The follower receives the pupils and head cached above; eyeHeight is the pupil's
			// height above the head bone at spawn time.
			EyeFollower eyeFollower = GetComponent<EyeFollower>();
			if (eyeFollower != null)
			{
				eyeFollower.leftEye = leftPupil.transform;
				eyeFollower.rightEye = rightPupil.transform;
				eyeFollower.head = headBone.transform;
				eyeFollower.headModel = headModel;
				eyeFollower.eyeHeight = leftPupil.transform.position.y - headBone.transform.position.y;
			}
			if (animator.runtimeAnimatorController == null)
			{
				UnityEngine.Debug.LogError("No animator controller for the avatar!", base.gameObject);
			}
			// Colors is 3 and includes the Items bit, so the UpdateGender call below also runs
			// UpdateItemsAndColors and the first equip happens here; when this component is
			// disabled, the bits wait for OnEnable instead.
			updated = UpdateType.Colors;
			UpdateGender();
			// Subscribed after the first refresh; OnDestroy removes both handlers.
			avatarCustomization.genderChangedListener += new AvatarChangedListener(UpdateGender);
			avatarCustomization.colorChangedListener += new AvatarChangedListener(UpdateColors);
		}

		/// <summary>
		/// Only the first matching branch runs; UpdateGender itself rebuilds items when the Items
		/// bit is set and then recolors, so the Gender branch also covers the other two.
		/// </summary>
		protected virtual void OnEnable()
		{
			if ((updated & UpdateType.Gender) == UpdateType.Gender)
			{
				UpdateGender();
			}
			else if ((updated & UpdateType.Items) == UpdateType.Items)
			{
				UpdateItemsAndColors();
			}
			else if ((updated & UpdateType.Colors) == UpdateType.Colors)
			{
				UpdateColors();
			}
		}

		/// <summary>
		/// Restarts each current layer-0 clip whose name contains idle, when a state of the same
		/// name exists, at a random offset so that avatars spawned together don't idle in step.
		/// </summary>
		protected virtual void Start()
		{
			AnimatorClipInfo[] currentAnimatorClipInfo = animator.GetCurrentAnimatorClipInfo(0);
			if (currentAnimatorClipInfo == null)
			{
				return;
			}
			AnimatorClipInfo[] array = currentAnimatorClipInfo;
			foreach (AnimatorClipInfo animatorClipInfo in array)
			{
				if (animatorClipInfo.clip.name.ToLowerInvariant().IndexOf("idle") >= 0 && animator.HasState(0, Animator.StringToHash(animatorClipInfo.clip.name)))
				{
					animator.Play(animatorClipInfo.clip.name, 0, animatorClipInfo.clip.length * UnityEngine.Random.Range(0f, 1f));
				}
			}
		}

		/// <summary>
		/// Unsubscribing with new delegates for the same methods removes the earlier entries, since
		/// delegate equality compares target and method; the skin material belongs to this avatar
		/// and is destroyed with it.
		/// </summary>
		private void OnDestroy()
		{
			if (avatarCustomization != null)
			{
				avatarCustomization.genderChangedListener -= new AvatarChangedListener(UpdateGender);
				avatarCustomization.colorChangedListener -= new AvatarChangedListener(UpdateColors);
			}
			if (newSkinMaterial != null)
			{
				UnityEngine.Object.Destroy(newSkinMaterial);
			}
		}

		/// <summary>
		/// SetupItems is told not to color, so colors are applied once here; when the component is
		/// disabled, only a pending bit is recorded.
		/// </summary>
		public void UpdateItemsAndColors(bool updateColors = true)
		{
			if (!base.enabled)
			{
				updated |= UpdateType.Colors;
				return;
			}
			SetupItems(updateColorsImmediately: false);
			if (updateColors)
			{
				UpdateColors();
			}
			updated = UpdateType.None;
		}

		/// <summary>
		/// Takes off every worn item, queues the profile's prefabs in itemsToWear, wears the queue,
		/// fills empty slots with defaults and marks Items in updated.
		/// </summary>
		protected virtual void SetupItems(bool updateColorsImmediately = true)
		{
			ClearEquippedItems();
			if (avatarCustomization.GetEquippedItems() != null)
			{
				List<int> list = null;
				foreach (int equippedItem in avatarCustomization.GetEquippedItems())
				{
					try
					{
						// An unknown ID yields no prefab and is skipped silently; only an ID whose
						// lookup throws is removed from the profile.
						GameObject prefab = WearableItems.Instance.GetPrefab(equippedItem);
						if (!(prefab != null))
						{
							continue;
						}
						if (forbiddenSlots != AvatarSlot.none)
						{
							WearableItem wearableItem = prefab.GetComponent<WearableItem>();
							if (wearableItem == null || (forbiddenSlots & wearableItem.slot) == wearableItem.slot)
							{
								continue;
							}
						}
						// Inserting at 0 reverses the profile order and puts profile items ahead
						// of any entries already in itemsToWear.
						itemsToWear.Insert(0, prefab);
					}
					catch (Exception ex)
					{
						UnityEngine.Debug.LogWarning("Got exception while equipping item ID " + equippedItem + ", ignoring..");
						UnityEngine.Debug.LogWarning(ex);
						if (list == null)
						{
							list = new List<int>();
						}
						list.Add(equippedItem);
					}
				}
				// IDs that threw are removed only after the loop, so the collection being
				// enumerated doesn't change during the enumeration.
				if (list != null && list.Count > 0)
				{
					foreach (int item in list)
					{
						avatarCustomization.GetEquippedItems().Remove(item);
						UnityEngine.Debug.Log(" - Unequip missing item " + item);
					}
				}
			}
			// Queued items go on before the defaults, so SetDefaultSlot finds their slots taken
			// and leaves them alone.
			WearPendingItems(updateColors: false);
			WearDefaultItems(updateColors: false);
			if (updateColorsImmediately)
			{
				UpdateColors();
			}
			updated |= UpdateType.Items;
		}

		/// <summary>
		/// Wears each queued prefab in order without saving to the profile, so a later item can
		/// replace an earlier one that shares its slots; null entries are logged and skipped, and
		/// the queue is always emptied.
		/// </summary>
		protected void WearPendingItems(bool updateColors = true)
		{
			for (int i = 0; i < itemsToWear.Count; i++)
			{
				GameObject gameObject = itemsToWear[i];
				if (gameObject != null)
				{
					WearItem(gameObject, saveToProfile: false, updateColors);
				}
				else
				{
					UnityEngine.Debug.LogWarning("Null entry in itemsToWear");
				}
			}
			itemsToWear.Clear();
		}

		/// <summary>
		/// Worn keys are merged into one bit set first and removed afterwards by walking
		/// avatarSlotValues, because UnWearItem removes from the dictionary that would otherwise be
		/// under enumeration; a slot value that shares a bit but holds no item leaves the
		/// dictionary unchanged.
		/// </summary>
		public void ClearEquippedItems()
		{
			int slotBits = 0;
			foreach (AvatarSlot key in equippedItemsVisible.Keys)
			{
				slotBits |= (int)key;
			}
			for (int i = 0; i < avatarSlotValues.Length; i++)
			{
				if ((slotBits & (int)avatarSlotValues[i]) != 0)
				{
					UnWearItem(avatarSlotValues[i], saveToProfile: false);
				}
			}
		}

		/// <summary>
		/// Fills hands, feet, hair, shirt and pants with the default item for the profile's gender
		/// wherever nothing already covers them.
		/// </summary>
		public void WearDefaultItems(bool updateColors = true)
		{
			SetDefaultSlot(AvatarSlot.hands);
			SetDefaultSlot(AvatarSlot.feet);
			SetDefaultSlot(AvatarSlot.hair);
			SetDefaultSlot(AvatarSlot.shirt);
			SetDefaultSlot(AvatarSlot.pants);
			if (updateColors)
			{
				UpdateColors();
			}
		}

		public void SetDefaultSlot(AvatarSlot avatarSlot)
		{
			if (equippedItemsVisible.ContainsKey(avatarSlot))
			{
				return;
			}
			// The default item ID depends on the profile's gender.
			int defaulSlotItemID = DefaultItems.GetDefaulSlotItemID(avatarSlot, avatarCustomization.Gender);
			try
			{
				GameObject prefab = WearableItems.Instance.GetPrefab(defaulSlotItemID);
				if (prefab != null)
				{
					// A worn item whose UsedSlots overlaps this slot also blocks the default; for
					// example, an item with the pants bit in its UsedSlots keeps the default pants
					// off.
					foreach (KeyValuePair<AvatarSlot, WearableItem> item in equippedItemsVisible)
					{
						if ((item.Value.UsedSlots & avatarSlot) != 0)
						{
							return;
						}
					}
					WearItem(prefab, saveToProfile: false, updateColors: false);
				}
			}
			catch (Exception exception)
			{
				// A failing default is logged and leaves the slot empty, without stopping the
				// other default slots.
				UnityEngine.Debug.LogError("Couldn't set default item for slot " + avatarSlot);
				UnityEngine.Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Wears by ID without saving to the profile or recoloring; an unknown ID does nothing.
		/// </summary>
		public void WearItem(int itemID)
		{
			GameObject prefab = WearableItems.Instance.GetPrefab(itemID);
			if (prefab != null)
			{
				WearItem(prefab, saveToProfile: false, updateColors: false);
			}
		}

		/// <summary>
		/// Instantiates the prefab, strips the model variant this avatar type can't use, removes
		/// conflicting items, attaches the copy to its slot's bone and registers it, then returns
		/// the new instance.
		/// </summary>
		public GameObject WearItem(GameObject itemPrefab, bool saveToProfile, bool updateColors = true)
		{
			GameObject itemObject = UnityEngine.Object.Instantiate(itemPrefab);
			WearableItem wearableItem = itemObject.GetComponent<WearableItem>();
			if (wearableItem == null)
			{
				// The item prefab must carry a WearableItem on its root object.
				throw new Exception("Item \"" + itemObject.name + "\" does not contain WearableItem component!");
			}
			// Model stripping and bone syncing run on the copy before it is attached, so only the
			// variant for this avatar type remains and a bone-synced mesh follows the avatar body.
			DestroyUnneededModels(wearableItem);
			itemObject.SetLayerRecursively(base.gameObject.layer);
			SyncBones(wearableItem, bodyModel);
			// The old item is removed before the new one is registered. slotsEmptied records that
			// anything was taken off, so the default items can refill the slots that were emptied.
			bool slotsEmptied = UnWearItem(wearableItem.slot, saveToProfile);
			// Slots named in hideSlots are emptied too; on the new model, hiding ears also
			// switches off the built-in ears, which UnWearItem turns back on when this item comes
			// off.
			for (int i = 0; i < avatarSlotValues.Length; i++)
			{
				AvatarSlot avatarSlot = avatarSlotValues[i];
				if (avatarSlot != wearableItem.slot && (wearableItem.hideSlots & avatarSlot) != 0)
				{
					UnWearItem(avatarSlot, saveToProfile);
					slotsEmptied = true;
					if (avatarSlot == AvatarSlot.ears && IsNewAvatarModel)
					{
						newAvatarCustomization.GetActiveEars().SetActive(value: false);
					}
				}
			}
			// Any worn item whose UsedSlots overlaps the new item's UsedSlots is taken off as
			// well, even when it is stored under a different key.
			foreach (KeyValuePair<AvatarSlot, WearableItem> item in equippedItemsVisible)
			{
				if ((item.Value.UsedSlots & wearableItem.UsedSlots) != 0 && !removeSlots.Contains(item.Key))
				{
					removeSlots.Add(item.Key);
				}
			}
			for (int j = 0; j < removeSlots.Count; j++)
			{
				UnWearItem(removeSlots[j], saveToProfile);
				slotsEmptied = true;
			}
			removeSlots.Clear();
			// Parenting with identity local position and rotation and unit local scale replaces
			// the prefab's own root transform values.
			GameObject bone = GetBone(wearableItem.slot);
			if (bone != null)
			{
				itemObject.transform.parent = bone.transform;
				itemObject.transform.localPosition = Vector3.zero;
				itemObject.transform.localRotation = Quaternion.identity;
				itemObject.transform.localScale = Vector3.one;
			}
			// Gloves and shoes get a mirrored copy on the left side, except for items synced to
			// the avatar bones on the new model.
			if (wearableItem.slot == AvatarSlot.gloves || wearableItem.slot == AvatarSlot.shoes)
			{
				if (!wearableItem.syncWithAvatarBones || !IsNewAvatarModel)
				{
					WearMirrorItem(wearableItem.slot, itemPrefab);
				}
			}
			// On the legacy model, a DefaultModelItem switches on one of the model's built-in
			// cloth meshes with the item's material and the skin color; a missing mesh throws.
			if (!IsNewAvatarModel && wearableItem is DefaultModelItem)
			{
				DefaultModelItem defaultModelItem = (DefaultModelItem)wearableItem;
				if (defaultModelItem.defaultModel != 0)
				{
					GameObject clothModel = GetClothModel(defaultModelItem.defaultModel);
					if (clothModel == null)
					{
						throw new Exception("Item \"" + itemObject.name + "\" cloth model not found!");
					}
					if (defaultModelItem.clothMaterial != null)
					{
						clothModel.GetComponent<Renderer>().material = defaultModelItem.clothMaterial;
						// The shared renderers list is refilled with the cloth model's renderers
						// before the skin color is applied to them.
						clothModel.GetComponentsInChildren(renderers);
						UpdateSkinColor(renderers);
					}
					clothModel.SetActive(value: true);
					clothModel.SetLayerRecursively(base.gameObject.layer);
				}
			}
			// The item is registered only after all removals, so none of the removal loops can
			// take off the item being worn.
			equippedItemsVisible[wearableItem.slot] = wearableItem;
			if (saveToProfile && itemEquipListener != null)
			{
				itemEquipListener(wearableItem, equipped: true);
			}
			if (wearableItem.slot == AvatarSlot.hat || wearableItem.slot == AvatarSlot.hair)
			{
				CheckHairClipping();
			}
			// Refilling defaults can re-enter WearItem through SetDefaultSlot, which skips slots
			// this item now holds or uses.
			if (slotsEmptied)
			{
				WearDefaultItems(updateColors: false);
			}
			if (updateColors)
			{
				UpdateColors();
			}
			// A head item hides the avatar's own head, brows, ears and pupils; UnWearItem shows
			// them again.
			if (wearableItem.slot == AvatarSlot.head)
			{
				SetHeadActive(active: false);
			}
			// The hair collider is stored before SetHeadItemPosition below, which raycasts against
			// it.
			if (wearableItem.slot == AvatarSlot.hair)
			{
				hairCollider = itemObject.GetComponentInChildren<Collider>();
			}
			if (wearableItem.slot == AvatarSlot.hat || wearableItem.slot == AvatarSlot.hair)
			{
				SetHeadItemPosition();
			}
			return itemObject;
		}

		private void DestroyUnneededModels(WearableItem itemDefinition)
		{
			// Outside play mode the item is left unchanged.
			if (!UnityEngine.Application.isPlaying)
			{
				return;
			}
			// Legacy avatar: the new model is removed and every legacy model shown.
			// DestroyImmediate removes an object at once instead of at frame end, so later
			// child-component lookups don't find it.
			if (!IsNewAvatarModel)
			{
				if (itemDefinition.newModel != null)
				{
					UnityEngine.Object.DestroyImmediate(itemDefinition.newModel);
					itemDefinition.newModel = null;
				}
				GameObject[] legacyModels = itemDefinition.legacyModels;
				for (int i = 0; i < legacyModels.Length; i++)
				{
					legacyModels[i].SetActive(value: true);
				}
			}
			else if (itemDefinition.newModel != null && itemDefinition.legacyModels != null && itemDefinition.legacyModels.Length > 0)
			{
				// New avatar: the legacy models are removed and the new model shown, but only when
				// both variants exist; otherwise the item stays as instantiated.
				GameObject[] legacyModels2 = itemDefinition.legacyModels;
				for (int i = 0; i < legacyModels2.Length; i++)
				{
					UnityEngine.Object.DestroyImmediate(legacyModels2[i]);
				}
				itemDefinition.legacyModels = null;
				itemDefinition.newModel.SetActive(value: true);
			}
		}

		/// <summary>
		/// Only on the new model, for an item with a new model marked syncWithAvatarBones, the
		/// item's first skinned mesh is bound to the avatar body's skinned mesh through BoneSync.
		/// </summary>
		private void SyncBones(WearableItem item, GameObject avatarBody)
		{
			if (IsNewAvatarModel && !(item.newModel == null) && item.syncWithAvatarBones)
			{
				SkinnedMeshRenderer componentInChildren = item.newModel.GetComponentInChildren<SkinnedMeshRenderer>();
				if (componentInChildren != null)
				{
					BoneSync.PerformBoneSync(item.newModel, componentInChildren, avatarBody.GetComponent<SkinnedMeshRenderer>(), true);
				}
			}
		}

		/// <summary>
		/// Takes off the item in the slot and returns true if one was there; the slot-specific
		/// follow-ups for hair clipping, the hair collider, head visibility and hat placement run
		/// even when the slot was empty.
		/// </summary>
		public bool UnWearItem(AvatarSlot slot, bool saveToProfile)
		{
			// TryGetValue leaves value null when the slot is empty.
			equippedItemsVisible.TryGetValue(slot, out var value);
			if (value != null)
			{
				// The listener is told of the removal before the object is destroyed.
				if (saveToProfile && itemEquipListener != null)
				{
					itemEquipListener(value, equipped: false);
				}
				if (!IsNewAvatarModel && value is DefaultModelItem)
				{
					DefaultModelItem defaultModelItem = (DefaultModelItem)value;
					if (defaultModelItem.defaultModel != 0)
					{
						GameObject clothModel = GetClothModel(defaultModelItem.defaultModel);
						if (clothModel != null)
						{
							clothModel.SetActive(value: false);
						}
					}
				}
				// The name is read before Destroy; the mirrored copy was instantiated from the
				// same prefab, so it carries the same name and is looked up by it under the mirror
				// bone.
				string name = value.gameObject.name;
				UnityEngine.Object.Destroy(value.gameObject);
				if (value.slot == AvatarSlot.gloves || value.slot == AvatarSlot.shoes)
				{
					GameObject mirrorBone = GetMirrorBone(value.slot);
					if (mirrorBone != null)
					{
						Transform transform = mirrorBone.transform.FindOnlyActive(name);
						if (transform != null)
						{
							// The copy is deactivated first because Destroy only takes effect at
							// frame end, and a search for active objects later in the same frame
							// would otherwise still find it.
							transform.gameObject.SetActive(value: false);
							UnityEngine.Object.Destroy(transform.gameObject);
						}
					}
				}
				equippedItemsVisible.Remove(slot);
			}
			if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
			{
				CheckHairClipping();
			}
			if (slot == AvatarSlot.hair)
			{
				hairCollider = null;
			}
			if (slot == AvatarSlot.head)
			{
				SetHeadActive(active: true);
			}
			// Ears hidden by the removed item come back on the new model.
			if (IsNewAvatarModel && value != null && (value.hideSlots & AvatarSlot.ears) != 0)
			{
				newAvatarCustomization.GetActiveEars().SetActive(value: true);
			}
			if (slot == AvatarSlot.hat || slot == AvatarSlot.hair)
			{
				SetHeadItemPosition();
			}
			return value != null;
		}

		/// <summary>
		/// Moves a worn hat's model along a ray from its Raycast child until that marker sits on
		/// the nearer of the hair and head surfaces; a hat without a Raycast child keeps its bone
		/// placement.
		/// </summary>
		private void SetHeadItemPosition()
		{
			if (!equippedItemsVisible.ContainsKey(AvatarSlot.hat))
			{
				return;
			}
			WearableItem wearableItem = equippedItemsVisible[AvatarSlot.hat];
			Transform raycastMarker = wearableItem.transform.FindTransformInChildren("Raycast");
			if (!(raycastMarker != null))
			{
				return;
			}
			RaycastHit hairHitInfo = default(RaycastHit);
			RaycastHit headHitInfo = default(RaycastHit);
			bool hairHit = false;
			bool headHit = false;
			// The ray is scaled by the hat's world x scale: at scale 1 it starts 10 units behind
			// the marker, points along the marker's forward axis and reaches 100 units.
			float scale = wearableItem.transform.lossyScale.x;
			Ray worldRay = new Ray(raycastMarker.position - raycastMarker.forward * 10f * scale, raycastMarker.forward);
			// Each collider is enabled only for its own Collider.Raycast call and disabled again,
			// so it takes no part in other physics.
			if (hairCollider != null)
			{
				hairCollider.enabled = true;
				hairHit = hairCollider.Raycast(worldRay, out hairHitInfo, 100f * scale);
				hairCollider.enabled = false;
			}
			// Created on first use as a convex MeshCollider on the head bone, using the new
			// model's dedicated collider mesh or the legacy head's skinned mesh.
			if (headCollider == null)
			{
				MeshCollider meshCollider = headBone.AddComponent<MeshCollider>();
				headCollider = meshCollider;
				meshCollider.convex = true;
				if (IsNewAvatarModel)
				{
					meshCollider.sharedMesh = ((NewAvatarResources)avatarResources).headColliderMesh;
				}
				else
				{
					meshCollider.sharedMesh = GetHeadModel().GetComponent<SkinnedMeshRenderer>().sharedMesh;
				}
			}
			headCollider.enabled = true;
			headHit = headCollider.Raycast(worldRay, out headHitInfo, 100f * scale);
			headCollider.enabled = false;
			// The hit nearer to the ray origin wins; with a single hit, that hit is used.
			Vector3 hitPoint = Vector3.zero;
			if (hairHit)
			{
				hitPoint = hairHitInfo.point;
			}
			if (headHit)
			{
				if (hairHit)
				{
					float hairHitSqrDistance = (hitPoint - worldRay.origin).sqrMagnitude;
					float headHitSqrDistance = (headHitInfo.point - worldRay.origin).sqrMagnitude;
					if (headHitSqrDistance < hairHitSqrDistance)
					{
						hitPoint = headHitInfo.point;
					}
				}
				else
				{
					hitPoint = headHitInfo.point;
				}
			}
			if (headHit || hairHit)
			{
				// The model keeps its distance to the marker, but the offset is turned to lie
				// along the ray. Example: with the marker 0.2 from the model and hit point P, the
				// model goes to P minus 0.2 times the ray direction and the marker ends exactly at
				// P.
				Transform model = FindModelTransform(wearableItem.transform);
				Vector3 markerOffset = raycastMarker.position - model.position;
				markerOffset = worldRay.direction * markerOffset.magnitude;
				model.position = hitPoint - markerOffset;
				raycastMarker.position = model.position + markerOffset;
			}
			else if (Game.IsDebugBuild)
			{
				UnityEngine.Debug.LogWarning("Raycast didn't hit! " + wearableItem.name, wearableItem.gameObject);
			}
		}

		/// <summary>
		/// Returns the child named Model or, when there is none, the first child.
		/// </summary>
		private Transform FindModelTransform(Transform itemTrans)
		{
			Transform model = itemTrans.FindTransformInChildren("Model");
			if (model == null)
			{
				model = itemTrans.GetChild(0);
			}
			return model;
		}

		private void SetHeadActive(bool active)
		{
			// On the new model, every head, ear and brow variant is hidden first and then only the
			// active ears and brows are set; the active head is set through GetHeadModel below.
			if (newAvatarCustomization != null)
			{
				newAvatarCustomization.HideHeads();
				newAvatarCustomization.HideEars();
				newAvatarCustomization.HideBrows();
				newAvatarCustomization.GetActiveEars().SetActive(active);
				newAvatarCustomization.GetActiveBrows().SetActive(active);
			}
			GetHeadModel().SetActive(active);
			leftPupil.SetActive(active);
			rightPupil.SetActive(active);
		}

		/// <summary>
		/// Second copy of a glove or shoe on the opposite bone, with x scale -1 so it is mirrored;
		/// it is not added to equippedItemsVisible, and UnWearItem finds it by name.
		/// </summary>
		private void WearMirrorItem(AvatarSlot slot, GameObject itemPrefab)
		{
			GameObject itemObject = UnityEngine.Object.Instantiate(itemPrefab);
			WearableItem wearableItem = itemObject.GetComponent<WearableItem>();
			DestroyUnneededModels(wearableItem);
			itemObject.SetLayerRecursively(base.gameObject.layer);
			SyncBones(wearableItem, bodyModel);
			GameObject mirrorBone = GetMirrorBone(slot);
			if (mirrorBone != null)
			{
				itemObject.transform.parent = mirrorBone.transform;
				itemObject.transform.localPosition = Vector3.zero;
				itemObject.transform.localRotation = Quaternion.identity;
				itemObject.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
		}

		/// <summary>
		/// Blend shape 0 at full weight is applied while a hat is worn; InflateHair sets it back to
		/// 0.
		/// </summary>
		private void DeflateHair(SkinnedMeshRenderer hairMesh)
		{
			hairMesh.SetBlendShapeWeight(0, 100f);
		}

		/// <summary>
		/// Called only while hair is worn, since the dictionary indexer throws for a missing key;
		/// the blend shape is reset only when the mesh has one.
		/// </summary>
		private void InflateHair()
		{
			WearableItem wearableItem = equippedItemsVisible[AvatarSlot.hair];
			if (wearableItem == null)
			{
				return;
			}
			if (wearableItem is WearableHairItem wearableHairItem)
			{
				wearableHairItem.WearHairWithHat(hatWorn: false);
			}
			SkinnedMeshRenderer hairMesh = wearableItem.GetComponentInChildren<SkinnedMeshRenderer>(includeInactive: false);
			if (hairMesh != null && hairMesh.sharedMesh.blendShapeCount > 0)
			{
				hairMesh.SetBlendShapeWeight(0, 0f);
			}
		}

		/// <summary>
		/// With no hat, clipped hair is restored and, on the new model, reinflated. With a hat but
		/// no hair, the clipper is reset. With both, the new model first uses the hair's hat
		/// variant and its blend shape; hair without a blend shape, and all legacy hair, is clipped
		/// by the hat's ClipMesh.
		/// </summary>
		private void CheckHairClipping()
		{
			bool hatWorn = equippedItemsVisible.ContainsKey(AvatarSlot.hat);
			bool hairWorn = equippedItemsVisible.ContainsKey(AvatarSlot.hair);
			if (!hatWorn)
			{
				if (hairWorn && hairClipper != null && hairClipper.clipped)
				{
					hairClipper.RestoreMesh();
				}
				if (hairWorn && IsNewAvatarModel)
				{
					InflateHair();
				}
				return;
			}
			if (!hairWorn)
			{
				if (hairClipper != null && hairClipper.clipped)
				{
					hairClipper.ResetHair();
				}
				return;
			}
			WearableItem hat = equippedItemsVisible[AvatarSlot.hat];
			// A hat without children, or hair with neither model variant, leaves the hair
			// unchanged.
			if (hat.transform.childCount == 0)
			{
				return;
			}
			WearableItem hair = equippedItemsVisible[AvatarSlot.hair];
			if (hair.newModel == null && (hair.legacyModels == null || hair.legacyModels.Length <= 0))
			{
				return;
			}
			if (IsNewAvatarModel)
			{
				// A hat marked dontMessWithHair leaves the hair alone, apart from telling a
				// WearableHairItem that no adjustment is wanted.
				bool adjustHair = true;
				if (hat is WearableHatItem wearableHatItem && wearableHatItem.dontMessWithHair)
				{
					adjustHair = false;
				}
				if (hair is WearableHairItem wearableHairItem)
				{
					wearableHairItem.WearHairWithHat(adjustHair);
				}
				if (!adjustHair)
				{
					return;
				}
				// When the hair mesh has a blend shape, deflating it is enough and no clipping
				// follows.
				SkinnedMeshRenderer hairMesh = hair.GetComponentInChildren<SkinnedMeshRenderer>(includeInactive: false);
				if (hairMesh != null && hairMesh.sharedMesh.blendShapeCount > 0)
				{
					DeflateHair(hairMesh);
					return;
				}
			}
			// A hat without a ClipMesh undoes any earlier clipping.
			Transform clipMesh = hat.transform.FindTransformInChildren("ClipMesh");
			if (clipMesh == null)
			{
				if (hairClipper != null && hairClipper.clipped)
				{
					hairClipper.ResetHair();
				}
				return;
			}
			if (hair.transform.childCount == 0)
			{
				return;
			}
			if (hairClipper == null)
			{
				// AddOrGetComponent reuses a HairClipper already on this object.
				hairClipper = base.gameObject.AddOrGetComponent<HairClipper>();
			}
			Renderer hairRenderer = hair.GetComponentInChildren<Renderer>(includeInactive: false);
			if (hairRenderer == null)
			{
				UnityEngine.Debug.LogWarning("Didn't find hair renderer in " + hair.name, hair);
			}
			else
			{
				hairClipper.ClipMesh(clipMesh, hairRenderer.transform);
			}
		}

		/// <summary>
		/// Maps a ClothModel to a legacy built-in cloth mesh by child name; values without a
		/// mapping return null.
		/// </summary>
		internal GameObject GetClothModel(ClothModel itemModel)
		{
			switch (itemModel)
			{
			case ClothModel.DefaultShirt:
				return modelInstance.transform.FindTransformInChildren("Shirt").gameObject;
			case ClothModel.DefaultDress:
				return modelInstance.transform.FindTransformInChildren("Dress").gameObject;
			case ClothModel.DefaultHands:
				return modelInstance.transform.FindTransformInChildren("Hands").gameObject;
			case ClothModel.DefaultPants:
				return modelInstance.transform.FindTransformInChildren("Pants").gameObject;
			case ClothModel.DefaultFeet:
				return modelInstance.transform.FindTransformInChildren("Feet").gameObject;
			default:
				return null;
			}
		}

		/// <summary>
		/// Hand items, gloves and shoes go on the right side, with GetMirrorBone giving the left
		/// side for the copy; any slot not listed goes on the hip bone.
		/// </summary>
		internal GameObject GetBone(AvatarSlot slot)
		{
			return slot switch
			{
				AvatarSlot.hair => headBone, 
				AvatarSlot.hat => headBone, 
				AvatarSlot.leftHandItem => leftHandBone, 
				AvatarSlot.rightHandItem => rightHandBone, 
				AvatarSlot.gloves => rightHandBone, 
				AvatarSlot.shoes => rightFootBone, 
				AvatarSlot.faceItem => headBone, 
				AvatarSlot.facialHair => headBone, 
				AvatarSlot.head => headBone, 
				AvatarSlot.belt => hipBone, 
				_ => hipBone, 
			};
		}

		private GameObject GetMirrorBone(AvatarSlot slot)
		{
			return slot switch
			{
				AvatarSlot.gloves => leftHandBone, 
				AvatarSlot.shoes => leftFootBone, 
				_ => hipBone, 
			};
		}

		/// <summary>
		/// On the legacy head, blend shape 5, the value of Morphs.Girl, is set to 0 with the male
		/// material for boys and to 100 with the female material otherwise; the method then replays
		/// a pending items refresh, recolors if asked and clears all pending bits.
		/// </summary>
		public void UpdateGender(bool updateColors = true)
		{
			if (!base.enabled)
			{
				updated |= UpdateType.Gender;
				return;
			}
			if (avatarModelType == AvatarModelType.LegacyAvatar)
			{
				SkinnedMeshRenderer headMesh = headModel.GetComponent<SkinnedMeshRenderer>();
				LegacyAvatarResources legacyAvatarResources = (LegacyAvatarResources)avatarResources;
				if (avatarCustomization.Gender == Gender.boy)
				{
					headMesh.SetBlendShapeWeight(5, 0f);
					headMesh.material = legacyAvatarResources.maleHeadMaterial;
				}
				else
				{
					headMesh.SetBlendShapeWeight(5, 100f);
					headMesh.material = legacyAvatarResources.femaleHeadMaterial;
				}
			}
			// A pending Items bit, which Awake's initial value also sets, makes this call rebuild
			// the items as well.
			if ((updated & UpdateType.Items) == UpdateType.Items)
			{
				UpdateItemsAndColors(updateColors);
			}
			if (updateColors)
			{
				UpdateColors();
			}
			updated = UpdateType.None;
		}

		/// <summary>
		/// Collects the visible renderers once and applies skin, clothes, hair and eye colors in
		/// that order; when the component is disabled, only a pending bit is recorded.
		/// </summary>
		public void UpdateColors(bool updateColors = true)
		{
			if (!base.enabled)
			{
				updated |= UpdateType.Items;
				return;
			}
			// The same list goes to skin and clothes coloring, and clothes coloring may remove the
			// pants renderer from it.
			LoadMeshRenderers();
			UpdateSkinColor(renderers);
			UpdateClothesColor(renderers);
			UpdateHairColor();
			UpdateEyeColor();
			updated = UpdateType.None;
		}

		/// <summary>
		/// Only the new model colors its irises; reading Renderer.material gives each pupil its own
		/// material instance.
		/// </summary>
		protected void UpdateEyeColor()
		{
			if (IsNewAvatarModel && avatarCustomization != null && leftPupil != null && rightPupil != null)
			{
				leftPupil.GetComponent<Renderer>().material.SetColor("_ColorIris", avatarCustomization.EyeColor);
				rightPupil.GetComponent<Renderer>().material.SetColor("_ColorIris", avatarCustomization.EyeColor);
			}
		}

		/// <summary>
		/// Hair and facial hair items take the hair color through their own shader property; on the
		/// new model, the active brows take it as _Color.
		/// </summary>
		internal void UpdateHairColor()
		{
			if (equippedItemsVisible.ContainsKey(AvatarSlot.hair))
			{
				SetItemColors(equippedItemsVisible[AvatarSlot.hair], avatarCustomization.HairColor, renderers);
			}
			if (equippedItemsVisible.ContainsKey(AvatarSlot.facialHair))
			{
				SetItemColors(equippedItemsVisible[AvatarSlot.facialHair], avatarCustomization.HairColor, renderers);
			}
			if (IsNewAvatarModel && newAvatarCustomization != null)
			{
				Renderer browsRenderer = newAvatarCustomization.GetActiveBrows().GetComponentInChildren<Renderer>();
				SetMaterialColors("_Color", avatarCustomization.HairColor, browsRenderer);
			}
		}

		protected void UpdateSkinColor(List<Renderer> renderersList = null)
		{
			if (IsNewAvatarModel)
			{
				// A prefab ID of 0 means the profile has none, so the card nearest the legacy
				// SkinColor is used instead.
				int skinColorID = avatarCustomization.NewSkinColorPrefabID;
				if (skinColorID == 0)
				{
					skinColorID = ChooseNearestSkinColor(avatarCustomization.SkinColor, skinColors);
				}
				ColorCardInfo colorCardInfo = ColorsMap.Instance.GetColorCardInfo(skinColorID);
				// All three card colors go into newSkinMaterial, so no renderer list is needed on
				// this path.
				newSkinMaterial.SetColor("_ColorBase", colorCardInfo.colorARGB.ARGBUIntToColor());
				newSkinMaterial.SetColor("_ColorHilight", colorCardInfo.color2ARGB.ARGBUIntToColor());
				newSkinMaterial.SetColor("_ColorShadow", colorCardInfo.color3ARGB.ARGBUIntToColor());
			}
			else
			{
				// The legacy path loads a fresh renderer list when none is passed in.
				if (renderersList == null)
				{
					renderersList = LoadMeshRenderers();
				}
				SetMaterialColors("_SkinColor", avatarCustomization.SkinColor, renderersList);
			}
		}

		protected void UpdateClothesColor(List<Renderer> renderersList = null)
		{
			// New model: each item is colored through its own shader settings; shirt, shoes and
			// hat take the clothes color and pants take the pants color.
			if (IsNewAvatarModel)
			{
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.shirt), avatarCustomization.ClothesColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.pants), avatarCustomization.PantsColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.shoes), avatarCustomization.ClothesColor, renderersList);
				SetItemColors(GetEquippedVisibleItem(AvatarSlot.hat), avatarCustomization.ClothesColor, renderersList);
				return;
			}
			if (renderersList == null)
			{
				renderersList = LoadMeshRenderers();
			}
			// The legacy Pants renderer gets the pants color and is removed from the list, so the
			// clothes pass below doesn't overwrite it; only the first match is handled.
			if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
			{
				for (int i = 0; i < renderersList.Count; i++)
				{
					if ("Pants" == renderersList[i].name)
					{
						UpdatePantsColor(renderersList[i]);
						renderersList.RemoveAt(i);
						break;
					}
				}
			}
			SetMaterialColors("_ClothesColor", avatarCustomization.ClothesColor, renderersList);
			// The hat's first renderer gets the clothes color as _ItemColor.
			if (equippedItemsVisible.ContainsKey(AvatarSlot.hat))
			{
				WearableItem wearableItem = equippedItemsVisible[AvatarSlot.hat];
				Renderer itemRenderer = wearableItem.gameObject.GetComponentInChildren<Renderer>();
				SetMaterialColors("_ItemColor", avatarCustomization.ClothesColor, itemRenderer);
			}
		}

		/// <summary>
		/// Does nothing when no pants are worn; without a renderer argument, it looks up the Pants
		/// renderer in a freshly loaded list.
		/// </summary>
		protected void UpdatePantsColor(Renderer pantsRenderer = null)
		{
			if (!equippedItemsVisible.ContainsKey(AvatarSlot.pants))
			{
				return;
			}
			if (pantsRenderer == null)
			{
				pantsRenderer = GetRenderer("Pants");
			}
			if (pantsRenderer != null)
			{
				SetMaterialColors("_ClothesColor", avatarCustomization.PantsColor, pantsRenderer);
			}
			else
			{
				UnityEngine.Debug.LogWarning("No pants renderer");
			}
		}

		public Animator GetAnimator()
		{
			return animator;
		}

		/// <summary>
		/// On the new model this is the currently active head variant; otherwise it is the head
		/// found in Awake.
		/// </summary>
		public GameObject GetHeadModel()
		{
			if (IsNewAvatarModel && newAvatarCustomization != null)
			{
				return newAvatarCustomization.GetActiveHead();
			}
			return headModel;
		}

		public GameObject GetLeftFootBone()
		{
			return leftFootBone;
		}

		public GameObject GetRightFootBone()
		{
			return rightFootBone;
		}

		/// <summary>
		/// Exact name match over the given list, or over a freshly loaded one when none is passed;
		/// null when no renderer has that name.
		/// </summary>
		private Renderer GetRenderer(string name, List<Renderer> renderersList = null)
		{
			if (renderersList == null)
			{
				renderersList = LoadMeshRenderers();
			}
			for (int i = 0; i < renderersList.Count; i++)
			{
				if (name == renderersList[i].name)
				{
					return renderersList[i];
				}
			}
			return null;
		}

		private void SetItemColors(WearableItem item, Color color, List<Renderer> rendererList)
		{
			if (item == null || !item.NeedShaderColor(IsNewAvatarModel))
			{
				return;
			}
			// The list is cleared and refilled with the item's active renderers, so the caller's
			// contents are lost.
			rendererList.Clear();
			item.GetComponentsInChildren(includeInactive: false, rendererList);
			string shaderColorName = item.GetShaderColorName(IsNewAvatarModel);
			foreach (Renderer renderer in rendererList)
			{
				// coloredMaterialIndex picks which material takes the color: 0 uses
				// Renderer.material, and an index outside the renderer's materials falls back to
				// the first one.
				if (item.coloredMaterialIndex == 0)
				{
					renderer.material.SetColor(shaderColorName, color);
				}
				else
				{
					Material[] materials = renderer.materials;
					if (item.coloredMaterialIndex >= 0 && item.coloredMaterialIndex < materials.Length)
					{
						materials[item.coloredMaterialIndex].SetColor(shaderColorName, color);
					}
					else
					{
						materials[0].SetColor(shaderColorName, color);
					}
				}
			}
		}

		/// <summary>
		/// Sets one color property on each renderer's own material instance; a null list does
		/// nothing.
		/// </summary>
		private void SetMaterialColors(string propertyName, Color color, List<Renderer> rendererList)
		{
			if (rendererList != null)
			{
				for (int i = 0; i < rendererList.Count; i++)
				{
					rendererList[i].material.SetColor(propertyName, color);
				}
			}
		}

		/// <summary>
		/// Single-renderer form; a missing renderer or material is logged in debug builds and
		/// skipped.
		/// </summary>
		private void SetMaterialColors(string propertyName, Color color, Renderer itemRenderer)
		{
			if (itemRenderer == null)
			{
				if (Game.IsDebugBuild)
				{
					UnityEngine.Debug.LogWarning("No renderer");
				}
			}
			else if (itemRenderer.material == null)
			{
				if (Game.IsDebugBuild)
				{
					UnityEngine.Debug.LogWarning("No material in rendeder " + itemRenderer.name);
				}
			}
			else
			{
				itemRenderer.material.SetColor(propertyName, color);
			}
		}

		/// <summary>
		/// Refills the shared list with the active renderers under this object and drops those
		/// whose names contain eye or pupil (case-sensitive), walking backward so RemoveAt skips no
		/// entries.
		/// </summary>
		private List<Renderer> LoadMeshRenderers()
		{
			GetComponentsInChildren(includeInactive: false, renderers);
			for (int i = renderers.Count - 1; i >= 0; i--)
			{
				Renderer renderer = renderers[i];
				if (renderer.name.Contains("eye") || renderer.name.Contains("pupil"))
				{
					renderers.RemoveAt(i);
				}
			}
			return renderers;
		}

		/// <summary>
		/// Gives the world bounds of every active renderer under this object except particle
		/// systems, or default(Bounds) when there are no renderers at all.
		/// </summary>
		internal Bounds GetBounds()
		{
			GetComponentsInChildren(includeInactive: false, renderers);
			if (renderers.Count > 0)
			{
				// After a RemoveAt the next renderer moves into the same index, so i is stepped
				// back to check it too.
				for (int i = 0; i < renderers.Count; i++)
				{
					if (renderers[i].GetType() == typeof(ParticleSystemRenderer))
					{
						renderers.RemoveAt(i);
						i--;
					}
				}
				Bounds result = renderers[0].bounds;
				for (int i = 1; i < renderers.Count; i++)
				{
					result.Encapsulate(renderers[i].bounds);
				}
				return result;
			}
			return default(Bounds);
		}

		/// <summary>
		/// Combines the bounds of the first renderer found under each cached bone and body part; a
		/// part that is null or has no renderer adds default(Bounds).
		/// </summary>
		internal Bounds GetMinimalBounds()
		{
			Bounds result = default(Bounds);
			result.Encapsulate(GetBounds(headBone));
			result.Encapsulate(GetBounds(GetHeadModel()));
			result.Encapsulate(GetBounds(leftFootBone));
			result.Encapsulate(GetBounds(rightFootBone));
			result.Encapsulate(GetBounds(leftHandBone));
			result.Encapsulate(GetBounds(rightHandBone));
			result.Encapsulate(GetBounds(feetModel));
			result.Encapsulate(GetBounds(handsModel));
			result.Encapsulate(GetBounds(bodyModel));
			return result;
		}

		private static Bounds GetBounds(GameObject gameObject)
		{
			if (gameObject == null)
			{
				return default(Bounds);
			}
			Renderer renderer = gameObject.GetComponentInChildren<Renderer>();
			if (renderer != null)
			{
				return (renderer.bounds);
			}
			return default(Bounds);
		}

		/// <summary>
		/// Returns null when the slot is empty.
		/// </summary>
		public WearableItem GetEquippedVisibleItem(AvatarSlot slot)
		{
			WearableItem value = null;
			equippedItemsVisible.TryGetValue(slot, out value);
			return value;
		}

		/// <summary>
		/// Resolves Automatic from GameSettings and falls back to legacy when that setting is also
		/// Automatic or the new resources fail to load; it rewrites avatarModelType, so it has to
		/// run before anything branches on the model type.
		/// </summary>
		private BaseAvatarResources ChooseAvatarModelToUse()
		{
			BaseAvatarResources baseAvatarResources = null;
			if (avatarModelType == AvatarModelType.Automatic)
			{
				avatarModelType = GameSettings.playerCreation.avatarModel;
				if (avatarModelType == AvatarModelType.Automatic)
				{
					UnityEngine.Debug.LogError("GameSettings.playerCreation.avatarModel can't be Automatic!", base.gameObject);
					avatarModelType = AvatarModelType.LegacyAvatar;
				}
			}
			if (avatarModelType == AvatarModelType.NewAvatar)
			{
				baseAvatarResources = Resources.Load<NewAvatarResources>("Avatar/NewAvatarResources");
				if (baseAvatarResources == null)
				{
					UnityEngine.Debug.LogWarning("New avatar requested but resources are missing, switching to Legacy..", base.gameObject);
					avatarModelType = AvatarModelType.LegacyAvatar;
				}
			}
			if (baseAvatarResources == null)
			{
				baseAvatarResources = Resources.Load<LegacyAvatarResources>("Avatar/AvatarResources");
				if (baseAvatarResources == null)
				{
					UnityEngine.Debug.LogError("Could not load legacy avatar resources!");
				}
			}
			return baseAvatarResources;
		}

		/// <summary>
		/// Returns the prefab ID of the card whose base color is closest to col, with the highlight
		/// and shadow colors counting a tenth and a hundredth as much; the list defaults to all
		/// skin cards, and on a tie the earlier card wins because the comparison is strict.
		/// </summary>
		public static int ChooseNearestSkinColor(Color col, List<ColorCardInfo> skinColors = null)
		{
			if (skinColors == null)
			{
				skinColors = (List<ColorCardInfo>)ColorsMap.Instance.GetColors(ColorUnlockType.Skin, true);
			}
			int index = 0;
			float nearestDifference = float.MaxValue;
			for (int i = 0; i < skinColors.Count; i++)
			{
				Color baseColor = skinColors[i].colorARGB.ARGBUIntToColor();
				Color highlightColor = skinColors[i].color2ARGB.ARGBUIntToColor();
				Color shadowColor = skinColors[i].color3ARGB.ARGBUIntToColor();
				float colorDifference = ColorDifference(col, baseColor);
				colorDifference += ColorDifference(col, highlightColor) / 10f;
				colorDifference += ColorDifference(col, shadowColor) / 100f;
				if (colorDifference < nearestDifference)
				{
					nearestDifference = colorDifference;
					index = i;
				}
			}
			return skinColors[index].prefabID;
		}

		public Material GetNewAvatarSkinMaterial()
		{
			return newSkinMaterial;
		}

		/// <summary>
		/// Weighted squared RGB distance that ignores alpha; for example, pure red against black
		/// gives 0.4, pure green against black gives 0.59, and identical colors give 0.
		/// </summary>
		private static float ColorDifference(Color col1, Color col2)
		{
			float r = col1.r;
			float g = col1.g;
			float b = col1.b;
			float r2 = col2.r;
			float g2 = col2.g;
			float b2 = col2.b;
			float redDifference = (r - r2) * (r - r2);
			float greenDifference = (g - g2) * (g - g2);
			float blueDifference = (b - b2) * (b - b2);
			return 0.4f * redDifference + 0.59f * greenDifference + 0.11f * blueDifference;
		}
	}
}
