/*
 * Defines inspector attributes that only carry data for property drawers: display text, or the
 * name of a sibling field together with a value to compare it with.
 */
using UnityEngine;

namespace Lanes
{
	/// <summary>
	/// A marker with no data. ForceScroll applies it to initDragAmount, and applies BitMask to its
	/// when mask.
	/// </summary>
	public class ReadOnlyAttribute : PropertyAttribute{}

	public class CommentAttribute : PropertyAttribute
	{
		public CommentAttribute(string text)
		{
			Text = text;
		}
		public string Text{ get; set; }
	}

	// bitmask
    public class BitMaskAttribute : PropertyAttribute { }

	public class EnumByStringAttribute : PropertyAttribute { }

	#region enum show / hide
	
    /// <summary>
    /// field names a sibling bool, and value is the state it is compared with.
    /// </summary>
    public class ShowByBoolAttribute : PropertyAttribute
    {
        public string field;
        public bool value;

        public ShowByBoolAttribute(string field, bool value)
        {
            this.field = field;
            this.value = value;
        }
    }
    
    public class EnableByBoolAttribute : PropertyAttribute
    {
        public string field;
        public bool value;

        public EnableByBoolAttribute(string field, bool value)
        {
            this.field = field;
            this.value = value;
        }
    }

	/// <summary>
	/// The enum value is given as a string. invert defaults to false here but to true on
	/// EnableByEnumAttribute.
	/// </summary>
	public class ShowByEnumAttribute : PropertyAttribute
	{
        public string value;
        public string field;
        public bool invert;

        public ShowByEnumAttribute(string field, string value, bool invert = false) 
        {
            this.field = field;
            this.value = value;
            this.invert = invert;
        }
    }
    
    public class EnableByEnumAttribute : PropertyAttribute
	{
        public string field;
        public string value;
        public bool invert;

        public EnableByEnumAttribute(string field, string value, bool invert = true)
        {
            this.field = field;
            this.value = value;
            this.invert = invert;
        }
    }
	
	#endregion

	#region Display Name
	
    public class DisplayNameAttribute : PropertyAttribute
    {
		public DisplayNameAttribute(string text)
		{
			Text = text;
		}
		public string Text{ get; set; }
    }

	/// <summary>
	/// Holds the name of a field rather than literal text, unlike DisplayNameAttribute.
	/// </summary>
	public class DisplayNameFromFieldAttribute : PropertyAttribute
	{
		public DisplayNameFromFieldAttribute(string field)
		{
			Field = field;
		}
		public string Field { get; set; }
	}

	#endregion
}
