/*
 * Loads a texture from Resources by the path carried in a chosen messenger event and assigns it to
 * the UITexture on the same object.
 */
using UnityEngine;

public class Hud_SetUITextureOnMessage : MonoBehaviour
{
    [Lanes.EnumByString]
    public MessengerEventsEnum message;

    private UITexture texture;

    /// <summary>
    /// True only when a listener was added, and guards the removal in OnDestroy.
    /// </summary>
    private bool isInitialized;
    
    private void Awake()
    {
        if (message != MessengerEventsEnum.NONE)
        {
            isInitialized = true;
            Messenger<string>.AddListener(message, SetTextureEventCallback);
        }
        else
        {
            Debug.LogError("Hud_LabelByMessage : missing type on object name: " + name);
        }

        texture = GetComponent<UITexture>();
    }

    private void SetTextureEventCallback(string newTexture)
    {
        // A path that is not found loads null, which clears the texture.
        texture.mainTexture = Resources.Load(newTexture) as Texture;
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger<string>.RemoveListener(message, SetTextureEventCallback);
        }
    }
}
