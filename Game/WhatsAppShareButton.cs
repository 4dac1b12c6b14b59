/*
 * Shares a localized text through WhatsApp. Start destroys the button where the service is
 * unavailable, and a click opens the composer with shareText localized; the completion callback
 * does nothing.
 */
using VoxelBusters.NativePlugins;

using UnityEngine;
using UnityEngine.SceneManagement;

using InGame.Utils;

public class WhatsAppShareButton : MonoBehaviour
{
	public string shareText;
	
	private void Start()
	{
		if(!NPBinding.Sharing.IsWhatsAppServiceAvailable())
		{
			Destroy(gameObject);
		}
	}

	private void OnClick()
	{
		WhatsAppShareComposer _shareComposer = new WhatsAppShareComposer();
		
		_shareComposer.Text = LocUtils.Localize(shareText);
		
		NPBinding.Sharing.ShowView(_shareComposer, FinishedSharing);
	}

	private void FinishedSharing (eShareResult _result)
	{
	}
}
