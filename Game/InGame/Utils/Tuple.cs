/*
 * Holds two values of any types as a pair whose items only its constructor sets, with Create
 * inferring the types.
 */
namespace InGame.Utils
{
	/// <summary>
	/// A pair of values.
	/// </summary>
	public class Tuple<T1, T2>
	{
		public Tuple(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}

		public T1 Item1 { get; private set; }
		public T2 Item2 { get; private set; }
	}

	public static class Tuple
	{
		/// <summary>
		/// Create(1, "a") gives a Tuple&lt;int, string&gt; without writing the type arguments.
		/// </summary>
		public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
		{
			return new Tuple<T1, T2>(item1, item2);
		}
	}
}
