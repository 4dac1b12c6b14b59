/*
 * Flies a gacha box from its position to a HUD target, optionally with a guaranteed hero token
 * overlay. When done, it broadcasts a collection message and deactivates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;

public class GachaBoxCollecting : MonoBehaviour {

    public UISprite   box_sprite;
    public UISprite   guaranteed_token_sprite;
    
    private GetWorldPosition.Objects destination;
    /// <summary>
    /// Set by setGuaranteedToken, read in OnEnable to show the overlay, and cleared in onFinish.
    /// Call setGuaranteedToken before the object is enabled.
    /// </summary>
    private bool guaranteedToken;

    void OnEnable()
    {
        play();

        if (guaranteed_token_sprite)
            guaranteed_token_sprite.gameObject.SetActive(guaranteedToken);
    }

    public void init(GetWorldPosition.Objects destination)
    {
        this.destination = destination;
    }

    /// <summary>
    /// Computes the screen-space offset to the target, converts it to world space and splits it
    /// between the outer x tween and the child "Sprite" y tween.
    /// </summary>
    private void play()
    {             
        Vector3 m_pos      = gameObject.transform.position;        
        Vector3 screen_pos = UICamera.currentCamera.WorldToScreenPoint(m_pos);
        Vector3 goto_pos   = GetWorldPosition.Instance.ofObject(destination);
        Vector3 local_pos  = transform.InverseTransformPoint(goto_pos - screen_pos);
        Vector3 world_pos  = UICamera.currentCamera.ScreenToWorldPoint(local_pos);

        gameObject.GetComponent<TweenPosition>().to.x = world_pos.x;
        gameObject.GetChildByName("Sprite").GetComponent<TweenPosition>().to.y = world_pos.y;

        StartCoroutine(playTween());
    }

    private IEnumerator playTween()
    {
        yield return new WaitForEndOfFrame();
        PlayTweens.ResetAndPlay(gameObject);
    }

    public void onFinish()
    {
        switch (destination)
        {
            case GetWorldPosition.Objects.Altar: Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_COLLECTED); break;
            case GetWorldPosition.Objects.Team: break;
            case GetWorldPosition.Objects.Gems: Messenger.Broadcast(MessengerEventsEnum.GEMS_COLLECTED); break;
        }

        guaranteedToken = false;
        gameObject.SetActive(false);
    }

    public void setGuaranteedToken(string hero)
    {
        guaranteedToken = true;
        if (guaranteed_token_sprite != null)
        {
            guaranteed_token_sprite.spriteName = hero+"_token2d";
        }
    }
}
