using System;

namespace ServiceMessages
{
	/// <summary>
	/// Reads the timestamps the messages carry as Common.StringDate strings (e.g.
	/// TournamentChatMessageBroadcast.timestamp) as dates: msg.timestamp.DateTime().
	/// </summary>
	public static class TimestampExtensions
	{
		/// <summary>
		/// Throws FormatException, as Common.StringDate.DateTime does, on text in neither format.
		/// </summary>
		public static DateTime DateTime(this string timestamp)
		{
			return Common.StringDate.DateTime(timestamp);
		}
	}
}
