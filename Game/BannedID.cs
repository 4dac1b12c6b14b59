/*
 * Holds an identifier and checks it against the content's banned list. The getter returns the MD5
 * hash of the stored value, so the list is keyed by hashes rather than raw ids.
 */
using UnityEngine;

public static class BannedID
{
    private static string bannedID;
    public static string id
    {
        // Hashes on every read. The setter stores the raw value.
        get { return MD5Hash.getMd5Hash(bannedID); }
        set { bannedID = value; }
    }

    public static bool isBanned()
    {
        if (Lanes.Content.BannedIDs.ContainsKey(id))
        {
            Debug.Log("Banned ID: " + id + " is in the BANNED list!");
            return true;
        }
        Debug.Log("Banned ID: " + id + " doesnt exist in the BANNED list!");
        return false;
    }
}
