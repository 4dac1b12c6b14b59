/*
 * Builds the token picker for gift requests: on each enable it clears the grid and adds one card
 * per token that Model.Gifts allows the player to request, with the token's id and quantity.
 */
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;
using Model;
using Lanes;
using Token = ServiceMessages.Token;

public class PanelGiftsRequest : MonoBehaviour
{
    public UIGrid grid;
    public GameObject prefab;

    void OnEnable()
    {
        NGUITools.DestroyChildren( grid.transform );
        PlayerProfile profile = PlayerProfile.Instance;

        List<Token> tokensAllowed = Gifts.TokensAllowedToRequest( Content.Parser, profile.data );
        
        foreach( Token token in tokensAllowed )
        {
            GameObject row = NGUITools.AddChild(grid.gameObject, prefab);
            row.name = token.id;
            row.GetComponent<GiftTokenCard>().initialize( token.id, token.quantity );
        }

        grid.GetComponent<UIGrid>().Reposition();
    }
}
