// Stand-in for AndroidPermission (UniAndroidPermission): the names of the Android runtime permissions the game asks for.
public enum AndroidPermission
{
	RECORD_AUDIO,
	WRITE_EXTERNAL_STORAGE,
}
