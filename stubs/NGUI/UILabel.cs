// Stand-in for UILabel (NGUI, Tasharen): a widget that holds the text and font settings set on it; it prints nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	string mText = "";

	public int fontSize = 16;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public bool supportEncoding = true;
	public int maxLineCount = 0;

	/// <summary>The text as it was set (null reads as empty).</summary>
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>The text with NGUI's markup (colours, [b], [url=] …) taken out, when encoding is on.</summary>
	public string processedText { get { return supportEncoding ? NGUIText.StripSymbols(mText) : mText; } }

	/// <summary>The size of the printed text: nothing is printed here, so the widget's own size.</summary>
	public Vector2 printedSize { get { return new Vector2(width, height); } }
}
