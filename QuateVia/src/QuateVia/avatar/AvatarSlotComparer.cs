/*
 * Compares AvatarSlot values with == and hashes each one by its value cast to int, for use by
 * dictionaries and sets.
 */
using System.Collections.Generic;
using QuateVia;

namespace QuateVia.avatar
{
    public struct AvatarSlotComparer : IEqualityComparer<AvatarSlot>
    {

        public bool Equals(AvatarSlot x, AvatarSlot y)
        {
            return x == y;
        }

        public int GetHashCode(AvatarSlot obj)
        {
            return (int)obj;
        }
    }

}
