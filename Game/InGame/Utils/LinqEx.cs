namespace InGame.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Game.Utils;
	

	/// <summary>
	/// Linq extended methods
	/// </summary>
	public static partial class LinqEx
	{
		/// <summary>
		/// Returns permutation from permutation sequence.
		/// </summary>
		[Obsolete]
		public static IEnumerable<T> Permutation<T>(this List<T> source, IEnumerable<int> permutation)
		{
			// Indices are read lazily as the result is enumerated, and each must be valid for the
			// list at that time. Repeated indices yield repeated elements.
			using (var it = permutation.GetEnumerator())
				while(it.MoveNext())
					yield return source[it.Current];
		}

		/// <summary>
		/// Returns permutation from permutation sequence.
		/// </summary>
		public static IEnumerable<T> Permutation<T>(this T[] source, IEnumerable<int> permutation)
		{
			// Same as the list overload. An index outside the array throws only when that element
			// is reached.
			using (var it = permutation.GetEnumerator())
				while(it.MoveNext())
					yield return source[it.Current];
		}

		/// <summary>
		/// Enumerates in [first..first+count-1]. i.e. Numbers in reverse order from first+count-1 to first inclusive.
		/// </summary>
		public static IEnumerable<int> ReverseRange(int first, int count)
		{
			// first 3 and count 4 yields 6, 5, 4, 3. A count of zero or less yields nothing.
			for(int i = first + count - 1; i >= first; i--)
				yield return i;
		}

		/// <summary>
		/// Enumerates elements after eliminating duplications.
		/// </summary>
		/// <param name="duplicateKey">Must be strict.</param>
		/// <param name="selector">This method is selecting element that for which method returns minimum value.</param>
		public static IEnumerable<T> EliminateDuplicates<T, U, V>(this IEnumerable<T> source, Func<T, U> duplicateKey, Func<T, V> selector)
		{
			// Within each key group, Best keeps the element with the smallest selector value, the
			// earliest one among ties. Groups come out in order of the first appearance of their
			// key.
			return source.GroupBy(duplicateKey).Select(g => g.Best(selector));
		}

		/// <summary>
		/// Finds the index of the first item matching an expression in an enumerable.
		/// </summary>
		/// <param name="source">The enumerable to search.</param>
		/// <param name="pred">The expression to test the items against.</param>
		/// <returns>The index of the first matching item, or -1 if no items match, or -2 if items is empty.</returns>
		public static int IndexOf<T>(this IEnumerable<T> source, Predicate<T> pred)
		{
			// Returns -2 for an empty source, separate from -1 for no match, so callers that test
			// for < 0 treat both as not found.
			using (var it = source.GetEnumerator())
				if (it.MoveNext())
				{
					int index = 0;
					do
					{
						if(pred(it.Current))
							return index;
						++index;
					}
					while(it.MoveNext());
					return -1;
				}
				else return -2;
		}

		/// <summary>
		/// Converts sequence of KeyValue pair to Dictionary
		/// </summary>
		public static Dictionary<K, V> ToDictionary<K, V>(this IEnumerable<KeyValuePair<K, V>> source)
		{
			// Add throws on a repeated key, so duplicate keys in the source are an error, not
			// last-wins.
			var result = new Dictionary<K, V>();
			foreach (var kv in source)
				result.Add(kv.Key, kv.Value);
			return result;
		}

		/// <summary>
		/// Splits a sequence based on a predicate. Equivalant to calling Where twice with opposite predicates (once with pred while other with !pred).
		/// </summary>
		public static void Split<TSource>(this IEnumerable<TSource> source, Predicate<TSource> pred, out List<TSource> yes, out List<TSource> no)
		{
			// One pass over the source, with the predicate called once per element. Each list
			// keeps source order.
			yes = new List<TSource>();
			no = new List<TSource>();
			foreach (var e in source)
				(pred(e) ? yes : no).Add(e);
		}

		/// <summary>
		/// Makes enumerable that iterates over the element n times.
		/// </summary>
		public static IEnumerable<TSource> AsRepeatedEnumerable<TSource>(this TSource source, int n)
		{
			int i = 0;
			// n of zero or less yields nothing.
			while (i++ < n)
				yield return source;
		}

		/// <summary>
		/// Creates sequence from the given arguments.
		/// </summary>
		/// <param name="source">Source sequence.</param>
		public static IEnumerable<TSource> Sequence<TSource>(params TSource[] source)
		{
            foreach (var p in source)
                yield return p;
		}

		/// <summary>
		/// Casts the sequence to the enumerable of specified type.
		/// </summary>
		/// <returns>An IEnumerable of the specified type containing the argument sequence.</returns>
		/// <param name="source">The source sequence.</param>
		/// <typeparam name="TSource">The type of the elements of the source sequence.</typeparam>
		/// <typeparam name="TReturn">The type of the elements of the return sequence.</typeparam>
		/// <remarks>This method is implemented by using deferred execution.</remarks>
		public static IEnumerable<TReturn> Cast<TSource, TReturn> (IEnumerable<TSource> source) where TSource : TReturn where TReturn : class
		{
			// Upcast through the TSource : TReturn constraint. Nothing runs until the result is
			// enumerated.
			return source.Select<TSource, TReturn>(Upcast<TSource, TReturn>);
		}

		/// <summary>
		/// Returns the union of multiple instances of specified type.
		/// </summary>
		/// <param name="source">The source sequence.</param>
		/// <typeparam name="TSource">The type of the elements of the source sequence.</typeparam>
		/// <returns>The set of unique elements of all the sequences.</returns>
		public static IEnumerable<TSource> Union<TSource> (params IEnumerable<TSource>[] source)
		{
			// Folds from an empty sequence, so no arguments gives an empty result. Duplicates are
			// dropped by default equality, keeping first occurrences in argument order.
			IEnumerable<TSource> result = Enumerable.Empty<TSource>();

			foreach (var e in source)
				result = result.Union(e);

			return result;
		}

		/// <summary>
		/// Returns the concatenation of multiple instances of specified type.
		/// </summary>
		/// <param name="source">The source sequence.</param>
		/// <typeparam name="TSource">The type of the elements of the source sequence.</typeparam>
		/// <returns>The elements of all the sequences, one after another.</returns>
		public static IEnumerable<TSource> Concat<TSource>(params IEnumerable<TSource>[] source)
		{
			// Nothing is read until enumeration. Arrays added to the argument list later are not
			// seen, but changes to the passed sequences are.
			IEnumerable<TSource> result = Enumerable.Empty<TSource> ();

			foreach (var e in source)
				result = result.Concat(e);

			return result;
		}

		/// <summary>
		/// Clone all element in the source sequence, assuming all the element extends ICloneable type
		/// </summary>
		/// <param name="source">Sequence of source.</param>
		/// <typeparam name="TSource">The 1st type parameter.</typeparam>
		/// <returns>The cloned sequence.</returns>
		public static IEnumerable<TSource> CloneDeep<TSource>(this IEnumerable<TSource> source) where TSource : ICloneable
		{
			// Clone is called again on every enumeration. Materialize once if the copies must stay
			// the same objects.
			return source.Select<TSource, TSource>(CloneElement<TSource>);
		}

		/// <summary>
		/// Clone all element in the source sequence, assuming all the element is structure.
		/// </summary>
		/// <param name="source">Sequence of source.</param>
		/// <typeparam name="TSource">The 1st type parameter.</typeparam>
		/// <returns>The cloned sequence.</returns>
		public static IEnumerable<TSource> Clone<TSource>(this IEnumerable<TSource> source) where TSource : struct
		{
			// Copying a struct by value duplicates its fields, but reference-type fields still
			// point to the same objects.
			return source.Select<TSource, TSource>(CopyElement<TSource>);
		}

		/// <summary>
		/// Returns element in the exact index of the source.
		/// The index loops back at the end of the given sequence.
		/// The source sequence *can be* empty. (In this case, return default value)
		/// </summary>
		public static TSource ElementAtChecked<TSource>(this IEnumerable<TSource> source, int index)
		{
			// The source is enumerated up to three times (Any, Count, ElementAt), so a sequence
			// that changes or is costly between passes gives inconsistent results.
			if (source.Any ())
				//We need to check if the source is empty. Empty sequence throws error.
			{
				int count = source.Count();
				// C# modulo keeps the sign of the dividend, so index -1 with count 5 gives -1,
				// which is shifted to 4.
				int actualIndex = index % count;
				// make sure that the actual index is not negative
				return source.ElementAt(actualIndex >= 0 ? actualIndex : actualIndex + count);
			}
			else
				return default(TSource);
		}

		/// <summary>
		/// Returns modified sequence, where given value (a) are replaced with the other (b)
		/// referenced by <paramref name="a"/>
		/// </summary>
		/// <param name="source">sequence to enumerate</param>
		/// <param name="a">element to replace</param>
		/// <param name="b">element to use as replacement</param>
		/// <typeparam name="TSource">The 1st type parameter.</typeparam>
		/// <returns>The modified sequence.</returns>
		public static IEnumerable<TSource> Replace<TSource>(this IEnumerable<TSource> source, TSource a, TSource b)
		{
			foreach (TSource current in source)
			{
				// Calls Equals on each element, so a null element throws NullReferenceException.
				yield return current.Equals(a)? b : current;
				// returns element if it's not equal to "a", else return "b"
			}
		}

		/// <summary>
		/// Returns modified sequence, where ('true' resulted)
		/// element are replaced with the given value (b).
		/// </summary>
		/// <param name="source"> sequence to enumerate</param>
		/// <param name="pred"> predicate to check</param>
		/// <param name="b"> replacement value</param>
		/// <typeparam name="TSource">The 1st type parameter.</typeparam>
		/// <returns> The modified sequence.</returns>
		public static IEnumerable<TSource> Replace<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> pred, TSource b)
		{
			foreach (TSource current in source)
			{
				yield return pred.Invoke(current) ? b : current;
				// returns element if it's not resulting in 'true' with supplied predicate, else return "b"
			}
		}

		/// <summary>
		/// Finds the best element in the source, supplied by the selector, and uses comparator to compare values.
		/// Stores extra value evaluated by resultSelector.
		/// </summary>
		/// <param name="source">The source sequence</param>
		/// <param name="selector">Projection function used to sort the best element</param>
		/// <param name="comparator">Comparator function to compare two projection (selector) values.</param>
		/// <param name="resultSelect">Converter function. Converts value selected from selector to returnable value</param>
		/// <typeparam name="TSource">Element type of the source sequence</typeparam>
		/// <typeparam name="TIndex">Projection value type used to sort the source sequence</typeparam>
		/// <typeparam name="TResult">Returnable value type</typeparam>
		/// <returns>Best element selected</returns>
		/// <seealso cref="Best{TSource,TIndex}(IEnumerable{TSource}, Func{TSource, TIndex})"/>
		public static TResult Best<TSource, TIndex, TResult>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector, Comparer<TIndex> comparator, Func<TSource, TIndex, TResult> resultSelect)
		{
			// Keeps the element whose projection is smallest under the comparer. The strict > 0
			// test keeps the earliest one among ties. An empty source returns default(TResult)
			// without calling resultSelect.
			using (var it = source.GetEnumerator())
				if (it.MoveNext())
				{
					TSource best = it.Current;
					TIndex bestValue = selector(it.Current);
					while(it.MoveNext())
					{
						TIndex val = selector(it.Current);
						if (comparator.Compare (bestValue, val) > 0)
						{
							bestValue = val;
							best = it.Current;
						}
					}
				
					return resultSelect(best, bestValue);
				}
				else
					return default(TResult);
		}
		
		/// <summary>
		/// Finds the best element in the source, supplied by the selector, and uses comparator to compare values.
		/// </summary>
		/// <param name="source">The source sequence</param>
		/// <param name="selector">Projection function used to sort the best element</param>
		/// <typeparam name="TSource">Element type of the source sequence</typeparam>
		/// <typeparam name="TIndex">Projection value type used to sort the source sequence</typeparam>
		/// <returns>Best element selected</returns>
		/// <seealso cref="Best{TSource, TIndex, TResult}(IEnumerable{TSource}, Func{TSource,TIndex}, Comparer{TIndex}, Func{TSource, TIndex, TResult})"/>
		public static TSource Best<TSource, TIndex>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector)
		{
			return source.Best(selector, Comparer<TIndex>.Default, (a, b) => a);
		}

		/// <summary>
		/// Partition source sequence into two unconditional parts.
		/// The first part (yield return) contains items that are selected by a predicate.
		/// The second part (when enumeration exhausts) contains items that are different from conditional parts.
		/// </summary>
		/// <param name="source">Source sequence</param>
		/// <param name="selector">Predicate to be used to split the source sequence</param>
		/// <typeparam name="TSource">Element type of the source sequence</typeparam>
		/// <returns>An IEnumerable consisting with source sequence (elements[1-n]) splitted into two parts by given predicate</returns>
		public static IEnumerable<TSource> Partition<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> selector)
		{
			// The source is enumerated twice and the selector runs twice per element. A sequence
			// that yields different items on each pass breaks the partition.
			using(var it = source.GetEnumerator())
				while(it.MoveNext())
					if(selector(it.Current))
						yield return it.Current;
			using(var it = source.GetEnumerator())
				while(it.MoveNext())
					if(!selector(it.Current))
						yield return it.Current;
		}

		/// <summary>
		/// Yields elements while pred holds, plus the first one that fails, then stops. If none
		/// fails, every element is yielded.
		/// </summary>
		public static IEnumerable<TSource> TakeWhileAndNext<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> pred)
		{
			using(var it = source.GetEnumerator())
				while(it.MoveNext())
					if (pred(it.Current))
						yield return it.Current;
					else
					{
						// return the first that fails the predicate
						yield return it.Current;
						yield break;
					}
		}

		/// <summary>
		/// Divides the source sequence into several sequence, and uses comparator to compare values.
		/// The sequence, without assumption that all elements are unique, have top score, is aggregated in a list and returned.
		/// </summary>
		/// <param name="source">The source sequence</param>
		/// <param name="selector">Projection function used to sort the best element</param>
		/// <param name="comparator">Comparator function to compare two projection (selector) values</param>
		/// <typeparam name="TSource">Element type of the source sequence</typeparam>
		/// <typeparam name="TIndex">Projection value type used to sort the source sequence</typeparam>
		/// <returns>Divided result sequence</returns>
		public static List<TSource> BestMany<TSource, TIndex>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector, Comparer<TIndex> comparator)
		{
			// Collects all elements tied for the smallest projection under the comparer, in source
			// order. Sign normalizes the compare result so that any positive or negative value
			// reaches case 1 or -1.
			using(var it = source.GetEnumerator()) // Obtaining Enumerator of source
				if(it.MoveNext()) // if enumerator can found its initial data
				{
					List<TSource> best = new List<TSource>() {it.Current};
					TIndex val, bestVal = selector(it.Current);
					while(it.MoveNext()) // if enumerator still enumerate additional data
					{	
						val = selector(it.Current);
						switch (Math.Sign(comparator.Compare(bestVal,val))) // compare current evaluated data with bestVal
						{
						// first case : bestVal greater than val
						case 1:
							// set bestVal to val and clear current TSource list
							bestVal = val;
							// A strictly smaller value starts a new set, dropping earlier ties.
							best.Clear();
							best.Add(it.Current);
							break;

						// second case : bestVal equal to val
						case 0:
							// add current TSource to list
							best.Add(it.Current);
							break;

						// last case : bestVal smaller than val
						case -1:
							break;
						}
					}
					return best; // return the best elements
				}
					
				// An empty source gives a new empty list, never null.
				return new List<TSource>();
		}

		/// <summary>
		/// Divides the source sequence into several sequence, and uses default comparator to compare values.
		/// The sequence, without assumption that all elements are unique, have top score, is aggregated in a list and returned.
		/// </summary>
		/// <param name="source">The source sequence</param>
		/// <param name="selector">Projection function used to sort the best element</param>
		/// <typeparam name="TSource">The original sequence type</typeparam>
		/// <typeparam name="TIndex">The projection function return type</typeparam>
		/// <returns>Divided result sequence</returns>
		/// <seealso cref="BestMany{TSource, TIndex}(IEnumerable{TSource}, Func{TSource, TIndex}, Comparer{TIndex})"/>
		public static List<TSource> BestMany<TSource, TIndex>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector)
		{
			return source.BestMany(selector, Comparer<TIndex>.Default);
		}

		/// <summary>
		/// Convert given source sequence to another type of sequence that accumulates
		/// an integer value identified with <paramref name="selector"/>. This conversion
		/// result maintains original order.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="selector">The selector.</param>
		public static IEnumerable<KeyValuePair<TSource, int>> AccumulatedScore<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector)
		{
			using(var it = source.GetEnumerator())
			{
				// Running total: weights 2, 3, 5 give 2, 5, 10. Integer sums can overflow
				// silently.
				int score = 0;
				while(it.MoveNext())
				{
					score += selector(it.Current);
					yield return new KeyValuePair<TSource, int>(it.Current, score);
				}
			}
		}

		/// <summary>
		/// Convert given source sequence to another type of sequence that accumulates
		/// an float value identified with <paramref name="selector"/>. This conversion
		/// result maintains original order.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="selector">The selector.</param>
		public static IEnumerable<KeyValuePair<TSource, float>> AccumulatedScore<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector)
		{
			using(var it = source.GetEnumerator())
			{
				float score = 0;
				while(it.MoveNext())
				{
					score += selector(it.Current);
					yield return new KeyValuePair<TSource, float>(it.Current, score);
				}
			}
		}

		/// <summary>
		/// Convert given source sequence to another type of sequence that accumulates
		/// an integer value identified with <paramref name="selector"/>. This conversion
		/// result maintains original order.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="selector">The selector.</param>
		public static IEnumerable<KeyValuePair<TSource, int>> AccumulatedScoreByIndex<TSource>(this IEnumerable<TSource> source, Func<int, int> selector)
		{
			using(var it = source.GetEnumerator())
			{
				int score = 0;
                int i = 0;
				while(it.MoveNext())
				{
                    // The selector receives the position, starting at 0, not the element.
                    score += selector(i++);
					yield return new KeyValuePair<TSource, int>(it.Current, score);
				}
			}
		}

		/// <summary>
		/// Convert given source sequence to another type of sequence that accumulates
		/// an float value identified with <paramref name="selector"/>. This conversion
		/// result maintains original order.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="selector">The selector.</param>
		public static IEnumerable<KeyValuePair<TSource, float>> AccumulatedScoreByIndex<TSource>(this IEnumerable<TSource> source, Func<int, float> selector)
		{
			using(var it = source.GetEnumerator())
			{
				float score = 0;
                int i = 0;
				while(it.MoveNext())
				{
                    score += selector(i++);
					yield return new KeyValuePair<TSource, float>(it.Current, score);
				}
			}
		}

		/// <summary>
		/// Randomly draws one element from the enumerable following constraint that each element
		/// must have a associated integer weight (more weight, more chance for it to be selected).
		/// </summary>
		public static TSource DrawRandomWeighted<TSource>(this IEnumerable<TSource> source, Func<TSource, int> weightSelector, Random random)
		{
			// Builds cumulative weights and picks the first entry whose total exceeds r in [0,
			// sum). Weights 2, 3, 5 choose indexes 0, 1 and 2 with chances 20, 30 and 50 percent.
			// A negative total makes Next throw. A zero total makes r 0, so nothing matches and
			// default(TSource) is returned.
			var enumeration = source.AccumulatedScore(weightSelector).ToArray();
			if(enumeration.Length == 0) return default(TSource);

			int sum = enumeration.Last().Value;
			// Zero-weight items never satisfy r < total unless an earlier one also missed, so they
			// cannot be drawn.
			int r = random.Next(sum);
			return enumeration.FirstOrDefault(v => r < v.Value).Key;
		}

		/// <summary>
		/// Randomly draws one element from the enumerable following constraint that each element
		/// must have a associated integer weight (more weight, more chance for it to be selected).
		/// Weight selection is based on position of element.
		/// </summary>
		public static TSource DrawRandomWeightedByIndex<TSource>(this IEnumerable<TSource> source, Func<int, int> weightSelector, Random random)
		{
			var enumeration = source.AccumulatedScoreByIndex(weightSelector).ToArray();
			if(enumeration.Length == 0) return default(TSource);

			int sum = enumeration.Last().Value;
			int r = random.Next(sum);
			return enumeration.FirstOrDefault(v => r < v.Value).Key;
		}

		/// <summary>
		/// Randomly draws one element from the enumerable following constraint that each element
		/// must have a associated float weight (more weight, more chance for it to be selected).
		/// </summary>
		public static TSource DrawRandomWeighted<TSource>(this IEnumerable<TSource> source, Func<TSource, float> weightSelector, MersenneTwister random)
		{
			// Scales the cumulative totals to [0, 1] by dividing by sum. Rounding can leave the
			// last total just under 1, in which case a draw near 1 matches nothing and
			// default(TSource) is returned.
			var enumeration = source.AccumulatedScore(weightSelector).ToArray();
			if(enumeration.Length == 0) return default(TSource);

			float sum = enumeration.Last().Value;
			double r = random.NextDouble();
			return enumeration.FirstOrDefault(v => r < (v.Value / sum)).Key;
		}

		/// <summary>
		/// Randomly draws one element from the enumerable following constraint that each element
		/// must have a associated float weight (more weight, more chance for it to be selected).
		/// Weight selection is based on position of element.
		/// </summary>
		public static TSource DrawRandomWeightedByIndex<TSource>(this IEnumerable<TSource> source, Func<int, float> weightSelector, Random random)
		{
			var enumeration = source.AccumulatedScoreByIndex(weightSelector).ToArray();
			if(enumeration.Length == 0) return default(TSource);

			float sum = enumeration.Last().Value;
			double r = random.NextDouble();
			return enumeration.FirstOrDefault(v => r < (v.Value / sum)).Key;
		}

		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			TKey key;
			return source.FirstInOrder(keySelector, out key);
		}
		
		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TReturn FirstInOrder<TSource, TKey, TReturn>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TReturn> returnSelector)
		{
			TKey key;
			return source.FirstInOrder(keySelector, returnSelector, out key);
		}

		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, out TKey key)
		{
			// The shared core uses factor 1, which keeps the element with the smallest key under
			// the comparer.
			return source.FirstInOrder(keySelector, Comparer<TKey>.Default, o => o, 1, out key);
		}

		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TReturn FirstInOrder<TSource, TKey, TReturn>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TReturn> returnSelector, out TKey key)
		{
			return source.FirstInOrder(keySelector, Comparer<TKey>.Default, returnSelector, 1, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			TKey key;
			return source.LastInOrder(keySelector, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TReturn LastInOrder<TSource, TKey, TReturn>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TReturn> returnSelector)
		{
			TKey key;
			return source.LastInOrder(keySelector, returnSelector, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, out TKey key)
		{
			return source.LastInOrder(keySelector, o => o, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TReturn LastInOrder<TSource, TKey, TReturn>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TReturn> returnSelector, out TKey key)
		{
			// The factor -1 flips the comparison, so the element with the largest key is kept.
			return source.FirstInOrder(keySelector, Comparer<TKey>.Default, returnSelector, -1, out key);
		}

		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
		{
			TKey key;
			return source.FirstInOrder(keySelector, keyComparer, out key);
		}

		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, out TKey key)
		{
			return source.FirstInOrder(keySelector, keyComparer, o => o, 1, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
		{
			TKey key;
			return source.LastInOrder(keySelector, keyComparer, out key);
		}

		/// <summary>
		/// Retrieves element that is the first minimal element when criterion is keySelector.
		/// </summary>
		public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, out TKey key)
		{
			return source.FirstInOrder(keySelector, keyComparer, o => o, -1, out key);
		}
		/// <summary>
		/// Retrieves element that is the first maximal element when criterion is keySelector.
		/// </summary>
		static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, int factor)
		{
			TKey key;
			return source.FirstInOrder(keySelector, keyComparer, o => o, factor, out key);
		}

		/// <summary>
		/// Retrieves element that is the first element which is maximal when following keyComparer as per keySelector.
		/// </summary>
		static TReturn FirstInOrder<TSource, TKey, TReturn>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, Func<TSource, TReturn> returnSelector, int factor, out TKey key)
		{
			// firstElem stays true only when the source is empty. Then returnSelector is never
			// called and key stays default(TKey).
			TSource bestElem = default(TSource);
			key = default(TKey);
			var firstElem = true;
			
			using (var it = source.GetEnumerator())
			{
				if (it.MoveNext())
				{
					firstElem = false;
					bestElem = it.Current;
					key = keySelector(bestElem);
				}

				while (it.MoveNext())
				{
					TSource curElem = it.Current;
					TKey curKey = keySelector(curElem);
					// The strict < 0 test keeps the earliest element among equal keys. With factor
					// 1 a smaller key wins; with -1 a larger key wins.
					if (factor * keyComparer.Compare(curKey, key) < 0)
					{
						bestElem = curElem;
						key = curKey;
					}
				}
			}

			return firstElem ? default(TReturn) : returnSelector(bestElem);
		}

		public static IEnumerable<T> AsSingleElement<T>(this T source)
		{
			yield return source;
		}

		public static IEnumerable<T> IEnumerable<T>(params T[] items)
		{
			foreach (T item in items)
			{
				yield return item;
			}
		}

		/// <summary>
		/// Follows selector links until null. A cycle in the links never ends.
		/// </summary>
		public static IEnumerable<T> GetChain<T>(this T source, Func<T, T> selector) where T : class
		{
			T current = source;
			while(current != null)
			{
				yield return current;
				current = selector(current);
			}
		}

		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random random)
		{
			// One random key per element. OrderBy is stable and reads the keys again on each
			// enumeration, so each enumeration gives a new order.
			return source.OrderBy(u => random.Next());
		}

		public static T Reduce<T>(this IEnumerable<T> source, Func<T,T,T> reduce)
		{
			// Starts from default(T), so the seed takes part in the fold, for example 0 for a sum
			// over ints.
			return source.Reduce(reduce, default(T));
		}

		public static T Reduce<T>(this IEnumerable<T> source, Func<T,T,T> reduce, T begin)
		{
			// An empty source returns begin unchanged.
			T result = begin;
			foreach (var t in source)
				result = reduce(result, t);

			return result;
		}

		/// <summary>
		/// A hash of the items in order, a null item counting 0, so two sequences that are
		/// SequenceEqual hash alike. Message classes fold it into their GetHashCode for list fields.
		/// </summary>
		public static int ItemsHash<T>(this IEnumerable<T> items)
		{
			int hash = 0;
			unchecked
			{
				foreach (T item in items)
					hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
			}
			return hash;
		}

		#region Linq Helpers
		
		static TSource CloneElement<TSource> (TSource i)
			where TSource : ICloneable
		{
			return (TSource)i.Clone();
		}

		static TSource CopyElement<TSource> (TSource i) where TSource : struct
		{
			return i;
		}

		#endregion
	}
}
