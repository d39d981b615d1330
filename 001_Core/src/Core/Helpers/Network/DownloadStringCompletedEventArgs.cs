/*
 * Holds the outcome of a string download: whether it was cancelled and the text received.
 */
namespace Core.Helpers.Network
{
	public class DownloadStringCompletedEventArgs
	{
		public DownloadStringCompletedEventArgs(bool cancelled, string result)
		{
			Cancelled = cancelled;
			Result = result;
		}

		public bool Cancelled { get; }

		public string Result { get; }
	}
}
