// Stand-in for UITextList (NGUI, Tasharen): a chat-style list of paragraphs, oldest dropped beyond paragraphHistory, shown on its label one per line.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;

	readonly List<string> mParagraphs = new List<string>();

	public IList<string> paragraphs { get { return mParagraphs; } }

	public void Clear()
	{
		mParagraphs.Clear();
		UpdateVisibleText();
	}

	public void Add(string text)
	{
		mParagraphs.Add(text);
		while (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		UpdateVisibleText();
	}

	void UpdateVisibleText()
	{
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}
