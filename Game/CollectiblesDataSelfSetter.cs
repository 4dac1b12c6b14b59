/*
 * On click, waits frame by frame until the player profile and its data exist, then hands the
 * profile's public collectibles list to PanelCollectibleManager's static data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//setear los datos de PlayerProfile.Instance.data.pub.collectibles
//en PanelCollectibleManager.data
public class CollectiblesDataSelfSetter : MonoBehaviour
{
	void OnClick(){
		StartCoroutine( OnClickCoroutine() );
	}

	System.Collections.IEnumerator OnClickCoroutine(){
		while( PlayerProfile.Instance == null || PlayerProfile.Instance.data == null ){
			yield return null;
		}
		PanelCollectibleManager.data = PlayerProfile.Instance.data.pub.collectibles;
	}
}
