/*
 * Maps ranking profiles onto six avatar slots, each made of a sprite and a texture that are handed
 * to AvatarManager. The slot lists are rebuilt in OnEnable and emptied in OnDisable, so
 * showFriendList only works while the object is active. AnimationFriendsController activates the
 * object before calling it. After the last profile shown, the first profile is repeated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationFriendsLogic : MonoBehaviour
{
	public GameObject container_1;
	public GameObject container_2;
	public GameObject container_3;
	public GameObject container_4;
	public GameObject container_5;
	public GameObject container_6;

	public  UISprite spr_container_1;
	public  UISprite spr_container_2;
	public  UISprite spr_container_3;
	public  UISprite spr_container_4;
	public  UISprite spr_container_5;
	public  UISprite spr_container_6;

	public UITexture text_container_1;
	public UITexture text_container_2;
	public UITexture text_container_3;
	public UITexture text_container_4;
	public UITexture text_container_5;
	public UITexture text_container_6;

	List<GameObject> containers = new List<GameObject>(6);
	List<UISprite> spr_containers = new List<UISprite>(6);
	List<UITexture> text_containers = new List<UITexture>(6);


	void OnDisable()
	{
		clearList();
	}

	void clearList()
	{
		containers.Clear();
		spr_containers.Clear();
		text_containers.Clear();
	}

	void OnEnable()
	{
		clearList();

		containers.Add(container_1);
		containers.Add(container_2);
		containers.Add(container_3);
		containers.Add(container_4);
		containers.Add(container_5);
		containers.Add(container_6);

		spr_containers.Add(spr_container_1);
		spr_containers.Add(spr_container_2);
		spr_containers.Add(spr_container_3);
		spr_containers.Add(spr_container_4);
		spr_containers.Add(spr_container_5);
		spr_containers.Add(spr_container_6);

	
		text_containers.Add(text_container_1);
		text_containers.Add(text_container_2);
		text_containers.Add(text_container_3);
		text_containers.Add(text_container_4);
		text_containers.Add(text_container_5);
		text_containers.Add(text_container_6);


	}

	public void showFriendList(List<ServiceMessages.RankingProfile> friendsList)
	{
		// The list must be non-empty, because friendsList[0] is read whenever the count is not 1.
		// For example, with 7 profiles, slots 0–4 get the first five and slot 5 repeats the first.
		// Profiles six and seven only appear after rotation brings them forward.
		int cnt = (friendsList.Count <= 5) ? friendsList.Count : 5;  // 5 first friends
		for (int i = 0; i < cnt; i++)
		{
			setAvatar(friendsList[i].avatar, i);
		}
		if (friendsList.Count == 1)  // only 1
			return;
		// cnt is at most 5, so this index always stays within the six slots.
		setAvatar(friendsList[0].avatar, cnt);  // 1st friend at tail
	}

	void setAvatar(string avatarName, int pos)
	{
		// When there is no AvatarManager instance, the slot keeps whatever image it already had.
		if (AvatarManager.Instance)
		{
            AvatarManager.Instance.Show(spr_containers[pos],null, text_containers[pos], avatarName, AvatarManager.Type.sprite);
		}
	}


}
