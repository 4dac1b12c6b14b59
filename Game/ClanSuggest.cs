/*
 * On every enable, subscribes to session messages and requests suggested clans for the player's
 * profile flag. An empty flag or either no-flag marker falls back to "EN". The ClanSuggest reply
 * is parsed into a ClanInfoList and passed to the shared grid.
 */
using UnityEngine;
using ServiceMessages;
using Lanes;
using System;

public class ClanSuggest : MonoBehaviour {

    public GridSearchSuggest grid;

    void OnEnable()
    {
        Debug.Log("**** list of suggested clans ");
        ClientSession.instance.OnMessage += OnMessage;

        // get the country code here
        string countryFlag = PlayerProfile.Instance.data.pub.flag;

        // it could be empty as ""
        if (string.IsNullOrEmpty(countryFlag) || countryFlag == "noflag" || countryFlag == "NO_FLAG")
            countryFlag = "EN";

        // The flag is lowercased before sending, so the fallback goes out as "en".
        ClientSession.instance.Send("ClanSuggest",countryFlag.ToLower());
    }

    void OnDisable()
    {
        ClientSession.instance.OnMessage -= OnMessage;
    }

    void OnMessage(Message m)
    {
        if (m.Type == "ClanSuggest")
        {
            Debug.Log("suggested clans received...");
            ClanInfoList list_clans = new ClanInfoList();
            list_clans.ParseFromMessage(m);
            grid.init(list_clans);
        }
    }

}
