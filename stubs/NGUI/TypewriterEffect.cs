// Stand-in for TypewriterEffect (NGUI, Tasharen): types its label's text out a character at a time (charsPerSecond, NGUI markup counted as one step) and calls onFinished when it is all shown; Finish shows it all at once.
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
	/// <summary>The effect whose onFinished list is being called.</summary>
	public static TypewriterEffect current;

	public int charsPerSecond = 20;
	public float delayOnPeriod = 0f;
	public float delayOnNewLine = 0f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UILabel mLabel;
	string mFullText = "";
	int mCurrentOffset = 0;
	float mNextChar = 0f;
	bool mReset = true;
	bool mActive = false;

	public bool isActive { get { return mActive; } }

	/// <summary>Starts typing the label's (current) text again from its first character.</summary>
	public void ResetToBeginning()
	{
		Finish();
		mReset = true;
		mActive = true;
		mNextChar = 0f;
		mCurrentOffset = 0;
		Update();
	}

	/// <summary>Shows the whole text now and calls onFinished.</summary>
	public void Finish()
	{
		if (mActive)
		{
			mActive = false;
			if (!mReset)
			{
				mCurrentOffset = mFullText.Length;
				mLabel.text = mFullText;
			}
			current = this;
			EventDelegate.Execute(onFinished);
			current = null;
		}
	}

	void OnEnable()
	{
		mReset = true;
		mActive = true;
	}

	void Update()
	{
		if (!mActive) return;

		if (mReset)
		{
			mCurrentOffset = 0;
			mReset = false;
			mLabel = GetComponent<UILabel>();
			mFullText = mLabel != null ? mLabel.text : "";
			mNextChar = 0f;
		}
		if (mLabel == null)
		{
			mActive = false;
			return;
		}

		while (mCurrentOffset < mFullText.Length && mNextChar <= RealTime.time)
		{
			int lastOffset = mCurrentOffset;
			int symbol = mFullText[mCurrentOffset] == '[' ? NGUIText.SymbolLength(mFullText, mCurrentOffset) : 0;
			mCurrentOffset += symbol > 0 ? symbol : 1;
			if (symbol > 0) continue;

			float delay = 1f / Mathf.Max(charsPerSecond, 1);
			char c = mFullText[lastOffset];
			if (c == '\n') delay += delayOnNewLine;
			else if (c == '.' || c == '!' || c == '?') delay += delayOnPeriod;
			mNextChar = (mNextChar == 0f ? RealTime.time : mNextChar) + delay;
		}
		mLabel.text = mFullText.Substring(0, Mathf.Min(mCurrentOffset, mFullText.Length));

		if (mCurrentOffset >= mFullText.Length)
		{
			mLabel.text = mFullText;
			current = this;
			EventDelegate.Execute(onFinished);
			current = null;
			mActive = false;
		}
	}
}
