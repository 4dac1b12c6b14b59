using Lanes;

namespace Inventory
{
	/// <summary>
	/// Facts about a hero card read from the content.
	/// </summary>
	public static class CardController
	{
		/// <summary>
		/// The hero's element in lower case ("fire", "nature", "water"); empty for a hero the content does not know.
		/// </summary>
		public static string GetElement(string heroName)
		{
			UnitData unit;
			if (heroName == null || !Content.UnitsData.TryGetValue(heroName, out unit))
				return string.Empty;
			return unit.element.ToString().ToLower();
		}
	}
}
