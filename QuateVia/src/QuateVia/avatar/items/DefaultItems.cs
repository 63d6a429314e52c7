/*
 * Maps avatar slots to default item IDs. The constants are item IDs, and hair depends on gender.
 */
namespace QuateVia.avatar.items
{
    public class DefaultItems
    {
        public const int DEFAULT_HANDS = 3;
        public const int DEFAULT_FEET = 2;
        public const int DEFAULT_HAIR_MALE = 1;
        public const int DEFAULT_HAIR_FEMALE = -960234895;
        public const int DEFAULT_SHIRT = 5;
        public const int DEFAULT_PANTS = 4;
        public const int DEFAULT_DRESS = 6;

        public static int GetDefaulSlotItemID(AvatarSlot avatarSlot, player.Gender gender)
        {
            switch(avatarSlot)
            {
                case AvatarSlot.feet:
                    return DEFAULT_FEET;
                case AvatarSlot.hair:
                    // Only Gender.boy gets DEFAULT_HAIR_MALE; any other gender gets
                    // DEFAULT_HAIR_FEMALE.
                    if (gender == player.Gender.boy)
                        return DEFAULT_HAIR_MALE;
                    else
                        return DEFAULT_HAIR_FEMALE;
                case AvatarSlot.hands:
                    return DEFAULT_HANDS;
                case AvatarSlot.pants:
                    return DEFAULT_PANTS;
                case AvatarSlot.shirt:
                    if (gender == player.Gender.boy)
                        return DEFAULT_SHIRT;
                    else
                        return DEFAULT_SHIRT;
                // -1 marks a slot with no default item.
                default:
                    return -1;
            }
        }
    }
}
