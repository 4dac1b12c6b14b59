/// <summary>
/// Tween groups named by what they show, passed to PlayTweens as (int). The numbers are the
/// tweenGroup set on the tweeners of the prefabs that play them.
/// </summary>
public enum PlayTweenJob
{
	AppearNoPlayersFound = 60,
	ShowAllNonSkippableEndSeasonCards = 61,
	ButtonPressedOK = 62,
	HideAllNonSkippableEndSeasonCards = 63,
}
