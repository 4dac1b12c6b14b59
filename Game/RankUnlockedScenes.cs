/*
 * Shows the arena scene tied to a rank, or hides the container when the rank has no scene. The
 * scene name is always shown. The image loads in colour when the rank number is at or above the
 * player's rank. Otherwise it loads a black-and-white material from the same path with "BW"
 * appended.
 */
using UnityEngine;
using System.Collections;
using Lanes;
using InGame.Utils;

public class RankUnlockedScenes : MonoBehaviour {
    public GameObject container;
    public UITexture texture;
    public UILabel name;

    public void Refresh(int rank)
    {
        var scene = Content.Ranks[rank.ToString()].scene;
        var hasScene = !string.IsNullOrEmpty(scene);
        container.SetActive(hasScene);
        if (hasScene)
        {
            name.text = Content.Scenes[scene].name.Localize();
            if (rank >= PlayerProfile.Instance.data.pub.rank)
            {
                StartCoroutine(LoadTexture(scene));
            }
            else
            {
                StartCoroutine(LoadMaterialBW(scene));
            }
        }
    }
    
    IEnumerator LoadTexture(string scene)
    {
        var pic = Content.Scenes[scene].image;
        var request = Resources.LoadAsync("Arenas/" + pic);
        yield return request;
        texture.mainTexture = request.asset as Texture2D;
        // Clears the material so that a black-and-white material set earlier doesn't stay on the
        // colour texture.
        texture.material = null;
    }

    IEnumerator LoadMaterialBW(string scene)
    {
        var pic = Content.Scenes[scene].image;
        var request = Resources.LoadAsync("Arenas/" + pic + "BW");
        yield return request;
        // Clears the texture so that only the loaded material draws. The cast gives null if the
        // asset isn't a Material.
        texture.mainTexture = null;
        texture.material = request.asset as Material;
    }
}
