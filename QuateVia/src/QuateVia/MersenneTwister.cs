/*
 * Implements MT19937. The constructor fills 624 state words from the seed, and NextUInt32
 * regenerates the whole table each time it is used up, then tempers one word per call. Every other
 * member (Sample, NextDouble, Next and NextBytes) is derived from NextUInt32.
 */
using System;

namespace QuateVia
{
    /// <summary>
    /// The MT19937 Mersenne Twister generator (Matsumoto and Nishimura) behind the System.Random
    /// interface: a long period and evenly spread numbers for choosing trial content. The same
    /// seed gives the same numbers.
    /// </summary>
    public class MersenneTwister : Random
    {
        private const int N = 624;
        private const int M = 397;

        private readonly uint[] mt = new uint[N];
        private int mti;

        public MersenneTwister() : this(Environment.TickCount ^ Guid.NewGuid().GetHashCode())
        {
        }

        public MersenneTwister(int seed)
        {
            mt[0] = (uint)seed;
            // The loop leaves mti at N, so the first NextUInt32 call regenerates the table before
            // any word is used.
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        /// <summary>
        /// The next 32 random bits.
        /// </summary>
        public uint NextUInt32()
        {
            if (mti >= N)
            {
                // Each new word combines the top bit of mt[k], the low 31 bits of the next word
                // and the word M places ahead. The modulo wraps indices past the end of the table.
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & 0x80000000u) | (mt[(k + 1) % N] & 0x7fffffffu);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                mti = 0;
            }
            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            x ^= x >> 18;
            return x;
        }

        /// <summary>
        /// A number in [0, 1).
        /// </summary>
        protected override double Sample()
        {
            // The largest 32-bit value times 2^-32 is just under 1, so the result stays below 1.
            return NextUInt32() * (1.0 / 4294967296.0);
        }

        public override double NextDouble()
        {
            return Sample();
        }

        public override int Next()
        {
            uint r;
            do
            {
                // Shifting right by one gives 0 to int.MaxValue, and int.MaxValue is redrawn so
                // that the result stays below it.
                r = NextUInt32() >> 1;
            } while (r == int.MaxValue);
            return (int)r;
        }

        public override int Next(int maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException("maxValue");
            return (int)(Sample() * maxValue);
        }

        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException("minValue");
            // The arithmetic is done in long so the range does not overflow. Next(int.MinValue,
            // int.MaxValue) spans 4294967295. For example, Next(-5, 5) with a sample of 0.5 gives
            // -5 + 5 = 0.
            return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
        }

        public override void NextBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte takes the low 8 bits of a fresh 32-bit draw.
                buffer[i] = (byte)NextUInt32();
            }
        }
    }
}
