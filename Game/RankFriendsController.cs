/*
 * Shows the friends who are at a given rank. The first Refresh finds a RankFriendsManager in the
 * scene and adds the friends prefab under the container. Each Refresh restarts the fill coroutine.
 * The fill waits for the manager to load, then hides the container if no friend is at that rank.
 * Otherwise it clears the animation controller, adds each matching friend and shows them.
 */
using Lanes;
using Model;
using ServiceMessages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RankFriendsController : MonoBehaviour {
    public GameObject friendsPrefab;
    private GameObject friendsObject;

    // Usado para manter o elemento da lista ativo
    public GameObject container;

    private RankFriendsManager manager;

    public void Refresh(int rank)
    {
        if (manager == null)
        {
            manager = FindObjectOfType<RankFriendsManager>();
            friendsObject = NGUITools.AddChild(container, friendsPrefab);
        }
        // Stops any fill still waiting for the manager, so an earlier rank cannot overwrite a
        // later one.
        StopAllCoroutines();
        StartCoroutine(FillFriends(rank));
    }
	
    IEnumerator FillFriends(int rank)
    {
        yield return new WaitUntil(() => manager.Loaded);
        
        var friends = manager.GetFriendsInRank(rank);

        container.SetActive(friends.Any());

        // Exits before the controller is touched, leaving any earlier friend list inside the
        // hidden container.
        if (friends.Count() == 0) yield break;

        var controller = friendsObject.GetComponent<AnimationFriendsController>();

        controller.clear();
        foreach (RankingProfile f in friends)
        {
            controller.addFriend(f);
        }
        controller.showFriends();
    }
}
