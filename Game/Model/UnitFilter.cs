/*
 * Holds the fields of a unit filter as plain strings. Each string defaults to empty except id,
 * which starts null, and by_tags starts as an empty array.
 */
using System.Diagnostics;

namespace Model
{
	[DebuggerDisplay("{id}")]
	public class UnitFilter
	{
		public string id;
		public string team            = string.Empty;
		public string category        = string.Empty;
		public string token           = string.Empty;
		public string element         = string.Empty;
		public string by_team         = string.Empty;
		public string by_category     = string.Empty;
		public string by_token        = string.Empty;
		public string by_element      = string.Empty;
		public string name            = string.Empty;
		public string level           = string.Empty;
		public string auto_level      = string.Empty;
		public string power_level     = string.Empty;
		public string[] by_tags       = new string[] {};
	}
}
