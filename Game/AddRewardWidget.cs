/*
 * Spawns at most one reward prefab as a child of this object in Awake, picked by the mode of the
 * next game.
 */
using UnityEngine;

public class AddRewardWidget : MonoBehaviour
{
    public GameObject rank;
    public GameObject campaign;
    public GameObject training;
    public GameObject tutorial;
    public GameObject tournament;

    public void Awake()
    {
        switch(GameManager.NextGameMode)
        {
            case Common.EGameMode.Tutorial1:
            case Common.EGameMode.Tutorial2:
                NGUITools.AddChild(gameObject, tutorial);
                break;
            case Common.EGameMode.ArenaTraining:
                NGUITools.AddChild(gameObject, training);
                break;
            case Common.EGameMode.Campaign:
                NGUITools.AddChild(gameObject, campaign);
                break;
            case Common.EGameMode.Tournament:
                NGUITools.AddChild(gameObject, tournament);
                break;
            // Replays, spectating and the first tutorial get no reward widget.
            case Common.EGameMode.Replay:
            case Common.EGameMode.Spectator:
            case Common.EGameMode.Tutorial0:
                break;
            // Every mode not listed above falls back to the rank prefab.
            default:
                NGUITools.AddChild(gameObject, rank);
                break;           
        }
    }
}
