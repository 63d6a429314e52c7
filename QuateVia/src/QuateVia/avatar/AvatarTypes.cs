/*
 * Types that describe an avatar: body parts, equipment slots as bit flags, face blend shapes,
 * expressions, and head, ear and eyebrow models. It also holds contracts for reading an avatar's
 * customization and for scaling it. IAvatarScaler receives a scale multiplier for each body part
 * by reference, and a call when scaling ends.
 */
using System;
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar {
    [Serializable]
    public enum AvatarBodyPart : byte {
        Avatar, Head
    }

    /// <summary>
    /// Each slot is one bit, so a set of slots is their sum; hat | shirt | pants is 2 + 4 + 16 =
    /// 22, and none is 0.
    /// </summary>
    [Flags]
    public enum AvatarSlot {
        none = 0,
        hair = 1 << 0,
        hat = 1 << 1,
        shirt = 1 << 2,
        hands = 1 << 3,
        pants = 1 << 4,
        feet = 1 << 5,
        leftHandItem = 1 << 6,
        rightHandItem = 1 << 7,
        facialHair = 1 << 8,
        faceItem = 1 << 9,
        shoes = 1 << 10,
        gloves = 1 << 11,
        head = 1 << 12,
        belt = 1 << 13,
        ears = 1 << 14
    }

    public enum BlendShape {
        BlendShapeBlink,
        BlendShapeLaugh,
        BlendShapeAngry,
        BlendShapeSurprised,
        BlendShapePerplexed,
        BlendShapeDisappointed,
        BlendShapeSad,
        BlendShapeShout,
        BlendShapeSniff,
        BlendShapeTongueOut,
        BlendShapeAteSomethingVile,
        BlendShapeTaste,
        BlendShapeEat1
    }

    public enum EarModel {
        Ears1, Ears2, Ears3, Ears4, Ears5
    }

    public enum ExpressionName {
        Normal, Laugh, Smile, Sad, Disappointed, Angry, Surprised, Nervous, Furious,
        Happy, Happy1, Happy2, Sad1, Sad2, Grr, Glad, HappyJump, Impressed
    }

    public enum EyeBrowModel {
        EyeBrows1, EyeBrows2, EyeBrows3, EyeBrows4, EyeBrows5, EyeBrows6
    }

    public enum HeadModel {
        Head1, Head2, Head3, Head4, Head5, Head6
    }

    public interface IAvatarCustomization {
        /// <summary>
        /// Events of type BaseAvatar.AvatarChangedListener, one for gender and one for colour.
        /// </summary>
        event BaseAvatar.AvatarChangedListener genderChangedListener;
        event BaseAvatar.AvatarChangedListener colorChangedListener;

        Gender Gender { get; }
        Color SkinColor { get; }
        int NewSkinColorPrefabID { get; }
        Color EyeColor { get; }
        Color HairColor { get; }
        Color ClothesColor { get; }
        Color PantsColor { get; }

        List<int> GetEquippedItems();

        HeadModel HeadModel { get; set; }
        EarModel EarsModel { get; set; }
        EyeBrowModel EyeBrowsModel { get; set; }
    }

    public interface IAvatarScaler {
        /// <summary>
        /// scaleMul is passed by ref, so an implementation can change the multiplier it is given in
        /// place.
        /// </summary>
        bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart);
        void OnAvatarScaleFinished();
    }
}

namespace QuateVia.avatar.items {
    public enum ClothModel {
        None, DefaultShirt, DefaultDress, DefaultHands, DefaultPants, DefaultFeet
    }
}
