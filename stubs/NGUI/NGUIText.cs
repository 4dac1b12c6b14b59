// Stand-in for NGUIText (NGUI, Tasharen): the text helpers the game calls; StripSymbols takes NGUI's markup out of a string.
using System.Text;

public static class NGUIText
{
	/// <summary>The text without its [RRGGBB], [RRGGBBAA], [-], [b], [i], [u], [s], [c], [sub], [sup], [url=…] markup (and their closing tags).</summary>
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			if (text[i] == '[')
			{
				int length = SymbolLength(text, i);
				if (length > 0)
				{
					i += length;
					continue;
				}
			}
			sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	/// <summary>The length of the markup symbol at index, or 0 when there is none.</summary>
	internal static int SymbolLength(string text, int index)
	{
		int close = text.IndexOf(']', index);
		if (close < 0) return 0;
		string tag = text.Substring(index + 1, close - index - 1);
		switch (tag)
		{
			case "-":
			case "b": case "/b":
			case "i": case "/i":
			case "u": case "/u":
			case "s": case "/s":
			case "c": case "/c":
			case "sub": case "/sub":
			case "sup": case "/sup":
			case "/url":
				return close - index + 1;
		}
		if (tag.StartsWith("url=")) return close - index + 1;
		if ((tag.Length == 6 || tag.Length == 8) && IsHex(tag)) return close - index + 1;
		return 0;
	}

	static bool IsHex(string s)
	{
		foreach (char c in s)
			if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'))) return false;
		return true;
	}
}
