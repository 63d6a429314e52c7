/*
 * Holds an NPC's appearance as a MonoBehaviour implementing IAvatarCustomization. This covers
 * gender, five colors, a skin prefab ID, equipped item IDs, and head, ear and eyebrow models.
 * Every setter stores its value and then notifies. Gender, color and item setters invoke their
 * event with true. The model setters push the current choices into the NewAvatarCustomization on
 * the sibling BaseAvatar's model instance. Setters notify even when the new value equals the old
 * one.
 */
using Candlelight;
using QuateVia.player;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
    [Serializable]
    public class NPCAvatarSettings : MonoBehaviour, IAvatarCustomization
    {
        public const int NUM_HEADS = 6;
        public const int NUM_EARS = 5;
        public const int NUM_EYEBROWS = 6;


        [SerializeField]
        [PropertyBackingField("Gender")]
        Gender _gender;

        public Gender Gender
        {
            get { return _gender; }
            set
            {
                _gender = value;
                // The value is stored before the event fires, so listeners read the new gender.
                CallOnGenderChange();
            }
        }

        public event BaseAvatar.AvatarChangedListener genderChangedListener;

        protected void CallOnGenderChange()
        {
            // With no subscribers, nothing happens.
            if (genderChangedListener != null)
                genderChangedListener(true);
        }

        [SerializeField]
        [PropertyBackingField("SkinColor")]
        Color _skinColor = new Color32(208, 169, 98, 255);

        public Color SkinColor
        {
            get { return _skinColor; }
            set
            {
                _skinColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// Without SerializeField, Unity does not save this private field, so it starts at 0 on
        /// each load.
        /// </summary>
        int _newSkinPrefabID;

        public int NewSkinColorPrefabID
        {
            get { return _newSkinPrefabID; }
            set
            {
                _newSkinPrefabID = value;
                // Shares the color event with the five color setters.
                CallOnColorChange();
            }
        }

        [SerializeField]
        [PropertyBackingField("HairColor")]
        Color _hairColor = new Color32(49, 25, 0, 255);

        public Color HairColor
        {
            get { return _hairColor; }
            set
            {
                _hairColor = value;
                CallOnColorChange();
            }
        }

        [SerializeField]
        [PropertyBackingField("EyeColor")]
        Color _eyeColor = new Color32(111, 115, 206, 255);

        public Color EyeColor
        {
            get { return _eyeColor; }
            set
            {
                _eyeColor = value;
                CallOnColorChange();
            }
        }

        [SerializeField]
        [PropertyBackingField("ClothesColor")]
        Color _clothesColor = Color.blue;

        public Color ClothesColor
        {
            get { return _clothesColor; }
            set
            {
                _clothesColor = value;
                CallOnColorChange();
            }
        }

        [SerializeField]
        [PropertyBackingField("PantsColor")]
        Color _pantsColor = Color.red;
        public Color PantsColor
        {
            get { return _pantsColor; }
            set
            {
                _pantsColor = value;
                CallOnColorChange();
            }
        }

        /// <summary>
        /// One event covers every color and the skin prefab ID, so listeners cannot tell which one
        /// changed.
        /// </summary>
        public event BaseAvatar.AvatarChangedListener colorChangedListener;

        protected void CallOnColorChange()
        {
            if (colorChangedListener != null)
                colorChangedListener(true);
        }

        [SerializeField]
        [PropertyBackingField("EquippedItems")]
        List<int> _equippedItems = new List<int>();

        /// <summary>
        /// Returns the stored list itself, so editing it fires no event. Only SetEquippedItems
        /// notifies.
        /// </summary>
        public List<int> GetEquippedItems()
        {
            return _equippedItems;
        }

        public void SetEquippedItems(List<int> items)
        {
            // Keeps the passed list by reference rather than copying it.
            _equippedItems = items;
            CallOnItemChange();
        }

        public event BaseAvatar.AvatarChangedListener itemsChangedListener;

        protected void CallOnItemChange()
        {
            if (itemsChangedListener != null)
                itemsChangedListener(true);
        }

        [Header("New avatar customization")]
        [SerializeField]
        [PropertyBackingField("HeadModel")]
        HeadModel _headModel;

        [SerializeField]
        [PropertyBackingField("EarsModel")]
        EarModel _earsModel;

        [SerializeField]
        [PropertyBackingField("EyeBrowsModel")]
        EyeBrowModel _eyeBrowsModel;

        public HeadModel HeadModel
        {
            get
            {
                return _headModel;
            }
            set
            {
                _headModel = value;

                UpdateModels();
            }
        }

        public EarModel EarsModel
        {
            get
            {
                return _earsModel;
            }
            set
            {
                _earsModel = value;

                UpdateModels();
            }
        }

        public EyeBrowModel EyeBrowsModel
        {
            get
            {
                return _eyeBrowsModel;
            }
            set
            {
                _eyeBrowsModel = value;

                UpdateModels();
            }
        }
        
        /// <summary>
        /// Applies all three model choices at once. It compares the active head and brows before
        /// and after, so follow-up work only runs when a different object became active.
        /// </summary>
        private void UpdateModels()
        {
            BaseAvatar avatar = GetComponent<BaseAvatar>();

            // Without a BaseAvatar or a model instance, the values are only stored.
            if (avatar == null || avatar.ModelInstance == null)
            {
                return;
            }
            NewAvatarCustomization customization = avatar.ModelInstance.GetComponent<NewAvatarCustomization>();
            if (customization != null)
            {
                GameObject head = customization.GetActiveHead();
                // Enum values are cast to int and passed as indexes.
                customization.ActivateHead((int)HeadModel);
                customization.ActivateEars((int)EarsModel);

                GameObject brows = customization.GetActiveBrows();
                customization.ActivateBrows((int)EyeBrowsModel);

                // Hair color is re-applied only when a different brows object became active.
                if (brows != customization.GetActiveBrows())
                {
                    avatar.UpdateHairColor();
                }

                // A new head or brows needs the expression component rebound to the newly active
                // skinned meshes.
                if (head != customization.GetActiveHead() || brows != customization.GetActiveBrows())
                {
                    NewAvatarExpressions expressions = avatar.GetComponent<NewAvatarExpressions>();
                    
                    if(expressions != null)
                    {
                        string currentExpressionName = expressions.CurrentExpression;
                        expressions.SetupSkins(customization.GetActiveHead().GetComponent<SkinnedMeshRenderer>(),
                            customization.GetActiveBrows().GetComponent<SkinnedMeshRenderer>());
                    }
                }
            }
        }

    }
}
