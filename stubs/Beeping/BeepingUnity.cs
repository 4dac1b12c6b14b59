// Stand-in for BeepingUnity (Beeping SDK): the microphone listener that decodes beep codes; it hears nothing, a test plays a beep with PlayBeep.
using UnityEngine;

public class BeepingUnity : MonoBehaviour
{
	public delegate void BeepHandler(int id, int error, string beepInfo);

	public event BeepHandler OnBeep;

	public string appId;
	public bool listening;
	public float receivedBeepsVolume;
	public float confidence;

	public void setAppId(string id)
	{
		appId = id;
	}

	public void startListening()
	{
		listening = true;
	}

	public void stopListening()
	{
		listening = false;
	}

	public float getReceivedBeepsVolume()
	{
		return receivedBeepsVolume;
	}

	public float getConfidence()
	{
		return confidence;
	}

	// What the SDK does when its decoder reports: id 0 early detection, id 1 complete decode.
	public void PlayBeep(int id, int error, string beepInfo)
	{
		if (!listening || OnBeep == null)
			return;
		OnBeep(id, error, beepInfo);
	}
}
