/// <summary>
/// Serializable fields filled by JsonUtility; BeepingController parses a decoded beep's JSON into
/// it and forwards its data field.
/// </summary>
[System.Serializable]
public class BeepStoryBoard
{
	public string type;
	public string data;
	public string title;
	public string brand;
	public string imgSrc;
	public string ogType;
	public string _id;
	public string avatar;
	public int init;
	public int final;
	public string createdAt;
	public string updatedAt;
	public string audioSrc;
}
