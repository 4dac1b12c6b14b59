/// <summary>
/// Whether a Messenger broadcast expects someone to listen. With REQUIRE_LISTENER (the default) an
/// event nobody listens to is reported in the log; DONT_REQUIRE_LISTENER sends it silently.
/// </summary>
public enum MessengerMode
{
	REQUIRE_LISTENER,
	DONT_REQUIRE_LISTENER,
}
