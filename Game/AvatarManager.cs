/*
 * Shows a player's avatar in NGUI widgets, choosing among an online profile picture in a texture,
 * a bundled default picture, or a named token sprite. Callers use the singleton Instance and call
 * Show with a parent object or with the widgets directly; Show hides whichever widgets are not
 * used. Profile pictures are held in a small cache of textures keyed by id. On a cache miss a
 * blank texture is returned at once and filled later by a coroutine that downloads the image.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Lanes;
using ServiceMessages;

public class AvatarManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the manager that awakened last wins, and the value
    /// is null again once any manager is destroyed.
    /// </summary>
    public static AvatarManager Instance { get; private set; }

    private const int MaxAvatarsFB = 20;
    /// <summary>
    /// Prefix that marks an avatar name as a profile picture. The id follows the prefix.
    /// </summary>
    private const string FACEBOOK_AVATAR_ID = "<fb>";
    private const int FACEBOOK_TEXTURE_SIZE = 128;

    private Avatar avatarType = Avatar.Circle;
    /// <summary>
    /// Cache of downloaded profile pictures. Each texture's name holds the id that GetPlayerFBPic
    /// looks up.
    /// </summary>
    private List<Texture2D> avatarsFB = new List<Texture2D>(MaxAvatarsFB);

    private static string defaultPicture = "Avatars/empty";
    private static string defaultVeePicture = "Avatars/Vee";

    public enum Type
    {
        sprite,
        sprite2d,
    }

    #region Unity
    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Finds the widgets by child name first. If a name is missing, it falls back to the first
    /// widget of that type anywhere under destine.
    /// </summary>
    public void Show(GameObject destine, string avatarName, Type type = Type.sprite)
    {
        UISprite sprite        = destine.GetChildByName("avatarSprite") ? destine.GetChildByName("avatarSprite").GetComponent<UISprite>() : null;
        UITexture texture      = destine.GetChildByName("AvatarTexture") ? destine.GetChildByName("AvatarTexture").GetComponentInChildren<UITexture>() : null;
        UI2DSprite sprite2d    = destine.GetChildByName("AvatarSprite2d") ? destine.GetChildByName("AvatarSprite2d").GetComponentInChildren<UI2DSprite>() : null;
        if (sprite == null)
        {
            // if no sprite search in children, it's necessary for eggs
            sprite = destine.GetComponentInChildren<UISprite>();
        }
        if (texture == null)
        {
            // if no texture search in children, it's necessary for eggs
            texture = destine.GetComponentInChildren<UITexture>();
        }
        if (sprite2d == null)
        {
            // if no sprite2d search in children, it's necessary for eggs
            sprite2d = destine.GetComponentInChildren<UI2DSprite>();
        }
        Show(sprite, sprite2d, texture, avatarName, type);
    }

    /// <summary>
    /// Routes on avatarName. A name with the prefix gets a profile picture. A null or empty name,
    /// "empty" or "Vee" gets a default picture. Any other name is a token shown either as an atlas
    /// sprite or as a native sprite, depending on type. If the widget that matches type is null,
    /// nothing is shown, but the texture is still hidden.
    /// </summary>
    public void Show(UISprite sprite, UI2DSprite sprite2d, UITexture texture, string avatarName, Type type = Type.sprite)
    {
        
        if (IsFBAvatar(avatarName))
        {
            if (sprite != null)
            {
                sprite.gameObject.SetActive(false);
            }
            if (sprite2d != null)
            {
                sprite2d.gameObject.SetActive(false);
            }
            if (texture != null)
            {
                texture.gameObject.SetActive(true);

                string facebookId = this.GetFacebookID(avatarName);

                // A bare prefix such as "<fb>" gives an empty id, so the default picture is used
                // instead of a download.
                Texture2D picture = !string.IsNullOrEmpty(facebookId) ? this.GetPlayerFBPic(facebookId) : Resources.Load<Texture2D>(defaultPicture);
                if (picture != null)
                {
                    texture.mainTexture = picture;
                }
            }
        }
        else if (string.IsNullOrEmpty(avatarName) || avatarName == "empty" || avatarName == "Vee")
        {
            SetDefaultAvatar(sprite, sprite2d, texture, avatarName);
        }
        else // is avatar
        {
            if (texture != null)
            {
                texture.gameObject.SetActive(false);
            }
            
            if (sprite != null && type == Type.sprite)
            {
                // For example, "knight" becomes the atlas sprite name "knight_token2d".
                string name = avatarName + "_token2d";
                if (sprite2d != null) sprite2d.gameObject.SetActive(false);
                sprite.gameObject.SetActive(true);
                sprite.spriteName = name;
            }

            if (sprite2d != null && type == Type.sprite2d)
            {
                Sprite sprite2DSprite = GetNativeAvatar(avatarName, avatarType);
                if (sprite != null) sprite.gameObject.SetActive(false);
                sprite2d.gameObject.SetActive(true);
                sprite2d.sprite2D = sprite2DSprite;
            }
        }
    }

    /// <summary>
    /// Compares the leading characters with the prefix. The length check keeps Substring from
    /// throwing on names shorter than the prefix.
    /// </summary>
    bool IsFBAvatar(string avatarName)
    {
        return avatarName != null && avatarName.Length >= FACEBOOK_AVATAR_ID.Length && avatarName.Substring(0, FACEBOOK_AVATAR_ID.Length) == FACEBOOK_AVATAR_ID;
    }

    string GetFacebookID(string avatarName)
    {
        // "<fb>12345" gives "12345". A name without the prefix gives an empty string.
        return this.IsFBAvatar(avatarName) ? avatarName.Substring(FACEBOOK_AVATAR_ID.Length) : string.Empty;
    }

    /// <summary>
    /// Does a linear search of the cache by texture name. On a miss it creates a 128x128 texture,
    /// starts the download into it and caches it. The texture is returned before the download
    /// completes, so a widget shows it blank until the coroutine fills it.
    /// </summary>
    Texture2D GetPlayerFBPic(string facebookID)
    {
        foreach (Texture2D picture in this.avatarsFB)
        {
            if (picture.name == facebookID)
            {
                // Picture already is in the cache
                return picture;
            }
        }

        // Pic is not in the cache
        Texture2D avatar = new Texture2D(FACEBOOK_TEXTURE_SIZE, FACEBOOK_TEXTURE_SIZE);
        avatar.name = facebookID;
        this.GetFBAvatar(avatar, facebookID);

        // When the cache holds 20 entries, the entry at index 19 is removed before the new one is
        // appended, so the count stays at 20.
        if(avatarsFB.Count >= MaxAvatarsFB) {
        	avatarsFB.RemoveAt(MaxAvatarsFB - 1);
        }
        avatarsFB.Add(avatar);
        
        
        return avatar;
    }

    void GetFBAvatar(Texture2D texture, string facebookID)
    {
        this.StartCoroutine(this.FetchFBPic(texture, facebookID));
    }

    /// <summary>
    /// Requests the large profile picture from the Graph API. It waits for the request to finish,
    /// then decodes the response into the texture passed in, so every widget already showing that
    /// texture updates in place.
    /// </summary>
    IEnumerator FetchFBPic(Texture2D texture, string facebookId)
    {
        string url = string.Format("https://graph.facebook.com/{0}/picture?type=large", facebookId); 
        WWW connection = new WWW(url);
        yield return connection;

        if (connection.error == null)
        {
            try
            {
                connection.LoadImageIntoTexture(texture);                    
            }
            catch(Exception e)
            {
                Debug.LogError("FetchFBPic exception: " + e.ToString());
                texture = Resources.Load<Texture2D>(defaultPicture);
            }
        }
        else
        {
            Debug.LogError("FetchFBPic connection error: " + connection.error);
            texture = Resources.Load<Texture2D>(defaultPicture);
        }
    }

    void SetDefaultAvatar(UISprite sprite, UI2DSprite sprite2d, UITexture texture, string avatar)
    {
        // Only "empty" maps to the empty picture. Null, "" and "Vee" all load the Vee picture.
        string picture = avatar == "empty" ? defaultPicture : defaultVeePicture;
        if (sprite != null)
        {
            sprite.gameObject.SetActive(false);
        }
        if (sprite2d != null)
        {
            sprite2d.gameObject.SetActive(false);
        }
        if (texture != null)
        {
            texture.gameObject.SetActive(true);
            texture.mainTexture = Resources.Load<Texture2D>(picture);
        }
    }
    #endregion Unity

    #region GetNative AvatarSprite
    /// <summary>
    /// Builds a throwaway Unit carrying only the name and asks it for the sprite in the given
    /// avatar style.
    /// </summary>
    private static Sprite GetNativeAvatar(String avatarName, Avatar avatarType)
    {
        Unit unit = new Unit();
        unit.name = avatarName;
        return unit.GetAvatarS(avatarType);
    }

    #endregion GetNative AvatarSprite
} // class AvatarManager
