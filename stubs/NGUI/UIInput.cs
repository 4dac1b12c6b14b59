// Stand-in for UIInput (NGUI, Tasharen): a text field holding its value (shown on its label); typed text goes through Insert, which applies onValidate and the character limit; Submit calls onSubmit.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose onSubmit/onChange list is being called.</summary>
	public static UIInput current;

	public UILabel label;
	public int characterLimit = 0;
	public string savedAs;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	protected string mValue = "";
	protected string mDefaultText = "";

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	/// <summary>The text; setting it shows it on the label and calls onChange when it changed.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	/// <summary>The text as shown (no masking here).</summary>
	public string displayValue { get { return mValue; } }

	/// <summary>Selected when it is UICamera's selected object.</summary>
	public bool isSelected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value)
			{
				if (isSelected) UICamera.selectedObject = null;
			}
			else UICamera.selectedObject = gameObject;
		}
	}

	/// <summary>Types the text at the end: each character passes onValidate (a '\0' answer drops it) and the character limit.</summary>
	public void Insert(string text)
	{
		StringBuilder sb = new StringBuilder(mValue);
		foreach (char ch in text)
		{
			if (characterLimit > 0 && sb.Length >= characterLimit) break;
			char c = onValidate != null ? onValidate(sb.ToString(), sb.Length, ch) : ch;
			if (c != 0) sb.Append(c);
		}
		value = sb.ToString();
	}

	public void Submit()
	{
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onSubmit);
			current = null;
		}
	}

	public void RemoveFocus() { isSelected = false; }

	protected void ExecuteOnChange()
	{
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	public void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}
}
