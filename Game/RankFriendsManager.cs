using Lanes;
using ServiceMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Gerencia as informações dos amigos exibidas nas listas de amigos
// É tolerável múltiplos managers nas cenas, é assumido que a atualização das informações dos amigos nos ranks não mudará entre instância para instância, vale o melhor esforço
// A separação por classes é para performance já que, se duas cenas estão requisitando o mesmo estado, é importante que não haja múltiplas instâncias se comunicando com o servidor
internal class RankFriendsManager : MonoBehaviour 
{
	/// <summary>
	/// Friend ids are sent to the server in pages of this size.
	/// </summary>
	private const int PAGE_SIZE = 25;
    private int friendPages = 0;
    private List<RankingProfile> rankingFriends;
    public bool Loaded { get { return loaded; } }
    private bool loaded = false;
	
    /// <summary>
    /// Only valid once Loaded is true; rankingFriends is null before the first reply.
    /// </summary>
    public IEnumerable<RankingProfile> GetFriendsInRank(int rank)
    {
        return rankingFriends.Where(r => r.rank == rank);
    }

    void OnEnable()
    {
        StartCoroutine(RefreshFriends());
    }

    void OnDisable()
    {
        if (ClientSession.instance != null)
            ClientSession.instance.OnMessage -= OnMessage;
    }

    IEnumerator RefreshFriends()
    {
        loaded = false;
        yield return new WaitUntil(() => FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded);
        // Subscribes before sending so no reply is missed.
        ClientSession.instance.OnMessage += OnMessage;

        var friendProfiles = FriendsManager.Instance.Friends;
        rankingFriends = null;
        friendPages = 0;
        var offset = 0;
        // For example, 60 friends are sent as 3 requests of 25, 25 and 10. If there are no
        // friends, nothing is sent and Loaded stays false.
        while (offset < friendProfiles.Count)
        {
            var count = Mathf.Min(friendProfiles.Count - offset, PAGE_SIZE);
            var profiles = friendProfiles.Skip(offset).Take(count).ToList();

            var ids = profiles.Select(p => p.id).ToList();
            offset += PAGE_SIZE;

            ServiceMessages.Message msg = ServiceMessages.Message.Create("FriendsListRanking");
            var list = new PublicIdList();
            list.ids = ids;
            list.Serialize(msg);
            ClientSession.instance.Send(msg);
            
            // Counts the replies still pending; OnMessage decreases it.
            friendPages++;
        }
        if (friendPages == 0)
            ClientSession.instance.OnMessage -= OnMessage;
    }
	
	void OnMessage (ServiceMessages.Message m)
	{
		if (m.Type == "FriendsListRanking")
		{
            var list = new RankingProfileList();
            list.ParseFromMessage(m);

            if (rankingFriends == null) rankingFriends = list.profiles;
            else rankingFriends.AddRange(list.profiles);

            friendPages--;
            // Loaded is set only after every page has replied, and then the handler unsubscribes.
            if (friendPages == 0)
            {
                loaded = true;
                ClientSession.instance.OnMessage -= OnMessage;
            }
		}
	}
}
