namespace InGame.Utils
{
	public static partial class LinqEx
	{
		/// <summary>
		/// The upcast that Cast selects each element through.
		/// </summary>
		private static TReturn Upcast<TSource, TReturn>(TSource source) where TSource : TReturn
		{
			return source;
		}
	}
}
