// Stand-in for SRDebug (SRDebugger, Stompy Robot): the in-game debug panel's service; there is no screen, so the panel only records whether it is shown.
public static class SRDebug
{
	public class Service
	{
		public bool IsDebugPanelVisible { get; private set; }

		public void ShowDebugPanel(bool requireEntryCode = true) { IsDebugPanelVisible = true; }

		public void HideDebugPanel() { IsDebugPanelVisible = false; }
	}

	public static readonly Service Instance = new Service();
}
