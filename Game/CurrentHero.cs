/*
 * Holds the id of the hero that the profile panels are showing.
 */
using UnityEngine;

public static class CurrentHero {
	private static string _id;
	public static string id {
		get {
			return _id;
		}
		set {
			_id = value;
		}
	}
}
