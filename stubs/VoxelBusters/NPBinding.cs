// Stand-in for VoxelBusters.NativePlugins (Cross Platform Native Plugins): no native share views here; showing one keeps it and reports the share's result (closed) at once.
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

		/// <summary>No WhatsApp on this machine.</summary>
		public bool IsWhatsAppServiceAvailable()
		{
			return false;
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
