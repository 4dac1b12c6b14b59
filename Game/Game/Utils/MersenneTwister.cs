using System;

namespace Game.Utils
{
	/// <summary>
	/// MT19937 Mersenne Twister: the seeded generator of the battle simulation, so that every peer that
	/// shares the seed draws the same numbers. It stands in wherever a System.Random is taken.
	/// </summary>
	public class MersenneTwister : Random
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MatrixA = 0x9908b0dfU;
		private const uint UpperMask = 0x80000000U;
		private const uint LowerMask = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MersenneTwister() : this(Environment.TickCount) { }

		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
		}

		/// <summary>The next 32 bits of the sequence.</summary>
		public uint NextUInt()
		{
			if (mti >= N)
			{
				int kk;
				uint y;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				}
				for (; kk < N - 1; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				}
				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				mti = 0;
			}

			uint x = mt[mti++];
			x ^= x >> 11;
			x ^= (x << 7) & 0x9d2c5680U;
			x ^= (x << 15) & 0xefc60000U;
			x ^= x >> 18;
			return x;
		}

		/// <summary>A non-negative int below int.MaxValue.</summary>
		public override int Next()
		{
			int r = (int)(NextUInt() >> 1);
			return r == int.MaxValue ? Next() : r;
		}

		public override int Next(int maxValue)
		{
			if (maxValue < 0) throw new ArgumentOutOfRangeException("maxValue");
			return (int)(NextDouble() * maxValue);
		}

		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue) throw new ArgumentOutOfRangeException("minValue");
			return minValue + (int)(NextDouble() * ((long)maxValue - minValue));
		}

		/// <summary>A double in [0, 1) with 32 bits of resolution.</summary>
		public override double NextDouble()
		{
			return NextUInt() * (1.0 / 4294967296.0);
		}

		protected override double Sample()
		{
			return NextDouble();
		}
	}
}
