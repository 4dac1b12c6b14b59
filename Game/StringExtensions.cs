using InGame.Utils;

/// <summary>
/// Text ids used as strings: "TID_X".Localize() is the text of that id in the current language.
/// </summary>
public static class StringExtensions
{
	public static string Localize(this string tid)
	{
		return LocUtils.Localize(tid);
	}
}
