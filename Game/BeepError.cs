/// <summary>
/// Serializable type holding a single title string, usable with JsonUtility.
/// </summary>
[System.Serializable]
public class BeepError
{
	public string title;
}
