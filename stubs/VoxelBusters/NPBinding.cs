// Stand-in for VoxelBusters.NativePlugins (Cross Platform Native Plugins): no native share views here; showing one keeps it and reports the share's result (closed) at once. WhatsApp is there only when a test says the device has it.
namespace VoxelBusters.NativePlugins
{
	public enum eShareResult
	{
		CLOSED
	}

	public interface IShareView
	{
	}

	public delegate void SharingCompletion(eShareResult _result);

	public class ShareSheet : IShareView
	{
		public string Text { get; set; }
	}

	public class WhatsAppShareComposer : IShareView
	{
		public string Text { get; set; }
	}

	public class Sharing
	{
		/// <summary>The last view shown, and the result given for it.</summary>
		public IShareView LastShown { get; private set; }
		public eShareResult Result = eShareResult.CLOSED;

		/// <summary>Whether the device has WhatsApp: off unless a test turns it on.</summary>
		public bool WhatsAppAvailable;

		public bool IsWhatsAppServiceAvailable()
		{
			return WhatsAppAvailable;
		}

		/// <summary>A new run of the engine: nothing shown, no WhatsApp.</summary>
		internal void Reset()
		{
			LastShown = null;
			Result = eShareResult.CLOSED;
			WhatsAppAvailable = false;
		}

		public void ShowView(IShareView _view, SharingCompletion _onCompletion)
		{
			LastShown = _view;
			if (_onCompletion != null) _onCompletion(Result);
		}
	}

	public class UI
	{
		public bool PopoverAtLastTouch { get; private set; }

		public void SetPopoverPointAtLastTouchPosition()
		{
			PopoverAtLastTouch = true;
		}
	}

	public static class NPBinding
	{
		public static readonly Sharing Sharing = new Sharing();
		public static readonly UI UI = new UI();
	}
}
