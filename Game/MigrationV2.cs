/*
 * Once the session is connected and the profile and content are loaded, spawns one popup from
 * Prefab. This happens only if the migration bonus global is non-zero and the profile is not yet
 * marked as migrated.
 */
using UnityEngine;
using System.Collections;

public class MigrationV2 : MonoBehaviour
{
    public GameObject Prefab;

	private IEnumerator Start()
	{
		while(!Lanes.ClientSession.IsConnected || PlayerProfile.Instance.data == null || !Lanes.Content.Downloaded) 
		{
			yield return null;
		}		
				
		if(Lanes.Content.Globals.GetInt("MIGRATION_2_0_BONUS_GEMS", 5000) != 0 && !PlayerProfile.Instance.data.migrated_v2_0)
		{
			GameObject pop = NGUITools.AddChild(gameObject, Prefab);
			pop.SetActive(true);
		}
	}
}
