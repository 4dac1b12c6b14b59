/*
 * Static helpers for scaling TimeSpans, chaining comparisons, random picks and normally
 * distributed floats, clamping, standard deviation, remaining-time arithmetic, enum value and flag
 * sets, list copying and combining ints into a hash. Each method stands alone: none shares state
 * or needs another to be called first.
 */
namespace InGame.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Game.Utils;
	using Common;


	public static class Utils
	{
		public static TimeSpan Times(this TimeSpan t, float times)
		{
			// The tick count is multiplied as a float and the long cast truncates toward zero,
			// e.g. 10 ticks times 1.5 gives 15 ticks.
			return TimeSpan.FromTicks((long)(t.Ticks * times));
		}

		public static TimeSpan DividedBy(this TimeSpan t, float by)
		{
			return TimeSpan.FromTicks((long)(t.Ticks / by));
		}

		public static Comparison<T> ChainedCompare<T>(params Comparison<T>[] comparisons)
		{
			// The returned comparison tries each comparison in order and returns the first nonzero
			// result; with none given, every pair compares equal.
			return
				(a, b) =>
				{
					foreach (var c in comparisons)
					{
						int comp = c(a, b);
							
						if (comp != 0)
							return comp;
					}

					return 0;
				};
		}
		
		public static T RandomDraw<T>(this T[] bucket, System.Random rand)
		{
			// rand.Next() is never negative, so the remainder is a valid index; an empty bucket
			// returns default(T).
			return bucket.Length == 0 ? default(T) : bucket[rand.Next() % bucket.Length];
		}

		public static float RandomNormal(System.Random random, float stdDev = 1f, float mean = 0f)
		{
			float u, v, sum;
			// Polar method: the loop repeats until the point lies strictly inside the unit circle
			// and is not the origin, where Log(sum) would be infinite.
			do
			{
				u = 2f * (float)random.NextDouble() - 1f;
				v = 2f * (float)random.NextDouble() - 1f;
				sum = u * u + v * v;
			}
			while (sum >= 1.0 || sum == 0);

			// f turns u into a standard normal sample, which is then scaled by stdDev and shifted
			// by mean; v only takes part in the rejection test.
			var f = (float)System.Math.Sqrt( -2.0 * System.Math.Log( sum ) / sum);
			return u * f * stdDev + mean;
		}
		
		public static float RandomNormal(MersenneTwister random, float stdDev = 1f, float mean = 0f)
		{
			float u, v, sum;
			do
			{
				u = 2f * (float)random.NextDouble() - 1f;
				v = 2f * (float)random.NextDouble() - 1f;
				sum = u * u + v * v;
			}
			while (sum >= 1.0 || sum == 0);
			
			var f = (float)System.Math.Sqrt( -2.0 * System.Math.Log( sum ) / sum);
			return u * f * stdDev + mean;
		}

		public static float ClampMargin(float value, float margin)
		{
			return Clamp(value, value - margin, value + margin);
		}

		public static T Clamp<T>(T val, T min, T max)
			where T : System.IComparable <T>
		{
			if (val.CompareTo(min) < 0) return min;
			else if (val.CompareTo(max) > 0) return max;
			else return val;
		}

		public static float ClampAbs(float val, float max)
		{
			// The sign is kept and the magnitude capped, e.g. val -7, max 3 gives -1 * 3 = -3; val
			// 0 gives 0.
			return System.Math.Sign(val) * System.Math.Min(System.Math.Abs(val), max);
		}

		public static double StandardDeviation(this IEnumerable<double> values)
		{
			double avg = values.Average();
			// Divides by the count (population deviation) and enumerates values twice; an empty
			// sequence makes Average throw.
			return Math.Sqrt(values.Average(v => Math.Pow(v - avg, 2)));
		}

		#region Manage Timestamp


		/// <summary>
		/// Get how much time left, based on the given timestamp and duration
		/// </summary>
		/// <returns>The remaining time.</returns>
		/// <param name="duration">Duration in hours</param>
		/// <param name="timestamp">Timestamp</param>
		/// <param name="now">Server now.</param>
		public static TimeSpan GetRemainingTime(float duration, string timestamp, DateTime now)
		{
			DateTime from = StringDate.DateTime(timestamp);
			return GetRemainingTime (duration, from, now);
		}

		/// <summary>
		/// Get how much time left, based on the given timestamp and duration
		/// </summary>
		/// <returns>The remaining time.</returns>
		/// <param name="duration">Duration in hours</param>
		/// <param name="then">DateTime object</param>
		/// <param name="now">Server now.</param>
		public static TimeSpan GetRemainingTime(float duration, DateTime then, DateTime now)
		{
			DateTime end = then.AddHours (duration);
			// The result turns negative once now is past the end, e.g. then 10:00 plus 1.5 hours
			// ends at 11:30, so now 12:00 gives minus 30 minutes.
			return end.Subtract (now);
		}

		#endregion


		public static T NthEnum<T> (int index)
			where T : struct, IConvertible
		{
			var table = Enum.GetValues (typeof(T));
			return (T)table.GetValue (index % table.Length);
		}

		public static int AllFlags<T>()
			where T : struct, IConvertible
		{
			int result = 0;
			// ORs every declared value together, e.g. values 1, 2 and 4 give 7.
			foreach (int nth in Enum.GetValues(typeof(T)))
				result |= nth;
			return result;
		}

		public static int AllFlagsBut<T>(params T[] except)
			where T : struct, IConvertible
		{
			int result = 0;
			foreach (int nth in Enum.GetValues(typeof(T)))
				if (!except.Contains((T)(object)nth))
					result |= nth;
			return result;
		}

		public static List<T> Copy<T> (this List<T> source)
		{
			if (source == null) return null;
			else
			{
				var result = new List<T>();
				// Shallow copy: a new list holding the same elements; a null source returns null.
				result.AddRange(source);
				return result;
			}
		}

		public static int Hash(params int[] values)
		{
			int hash = 13;
			// e.g. Hash(1, 2) = (13*7+1)*7+2 = 646.
			foreach (int v in values)
				hash = hash * 7 + v;
			return hash;
		}
	}
}
