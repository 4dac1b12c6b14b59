/*
 * Fills in a kill message: the killed unit's avatar and "killed" marker appear on its own team's
 * side, the attacker's avatar on the other side, and an optional label names the kind of kill.
 * When the kill carries a score, it can also launch a skull particle, pausing score refresh until
 * the particle's callbacks update the score and restart it. Setup returns true only when that
 * particle is launched.
 */
using System.Linq;
using Common;
using Lanes;
using UnityEngine;

// Has to work with messages and skulls at the same time
public class KillMsg : MonoBehaviour
{
    [Header("Ally")]
    public UI2DSprite allySprite;
    public Transform allySkullAnchor;
    public UnityEngine.GameObject allyKilled;

    [Header("Enemy")]
    public UI2DSprite enemySprite;
    public Transform enemySkullAnchor;
    public UnityEngine.GameObject enemyKilled;

    [Comment("Change text depending on what unit has been killed (optional)")]
    public LocalizeLabel changeLabel;

    public string TIDchampionKilled = "TID_HERO_KILLED";
    public string TIDtowerKilled = "TID_TOWER_KILLED";
    public string TIDtitanKilled = "TID_TITAN_KILLED";

    public Lanes.Avatar avatarType = Lanes.Avatar.Circle;

    /// <summary>
    /// Both markers stay hidden until Setup picks one.
    /// </summary>
    void Start()
    {
        if (allyKilled) allyKilled.SetActive(false);
        if (enemyKilled) enemyKilled.SetActive(false);
    }

    /// <summary>
    /// Everything named 1 follows the target's team and everything named 2 the other side: for an
    /// enemy target, enemySprite shows the target, allySprite the attacker, enemyKilled is shown
    /// and allyKilled hidden.
    /// </summary>
    internal bool Setup(SimulationEvent e, int score)
    {
        var playerTeam = GameManager.Instance.GetPlayerTeam();
        var sprite1 = e.target.team != playerTeam ? enemySprite : allySprite;
        var sprite2 = e.target.team != playerTeam ? allySprite : enemySprite;
        var kill1 = e.target.team != playerTeam ? enemyKilled : allyKilled;
        var kill2 = e.target.team != playerTeam ? allyKilled : enemyKilled;

        if (kill1)
            kill1.SetActive(true);

        if (kill2)
            kill2.SetActive(false);

        SetSprite(sprite2, e.attacker);
        SetSprite(sprite1, e.target);

        if (changeLabel)
        {
            // Tower is checked before Unit4, so a tower always gets the tower text; anything else
            // gets the champion text.
            changeLabel.SetText(
                e.target.type == GameObjectType.Tower ? TIDtowerKilled :
                e.target.unitType == UnitType.Unit4 ? TIDtitanKilled :
                TIDchampionKilled
            );
        }

        // Skulls are skipped when score is 0 or less, or when the global SKULLS_FROM_UNITS is
        // exactly "1".
        if (score > 0 && Content.Globals.GetString("SKULLS_FROM_UNITS", string.Empty) != "1")
        {
            var skullAnchor = e.target.team != playerTeam ? enemySkullAnchor : allySkullAnchor;
            // Takes the first particle not flagged displayAfterBattleEnd whose enemy flag is the
            // opposite of whether the target is an enemy; if none is found, Setup returns false
            // and the score is left alone here.
            var achievement = MinionDeployParticle.Instances.FirstOrDefault
            (m => !m.displayAfterBattleEnd && m.enemy != (e.target.team != playerTeam));

            if (achievement)
            {
                // we need to prevent two concurrent increments
                SimulationEventMsgManager.StopScoreRefresh(e, playerTeam);

                achievement.DeployParticle(skullAnchor.position, score, () =>
                {
                    SimulationEventMsgManager.UpdateScore(e, playerTeam, 1);
                },
                () =>
                {
                    SimulationEventMsgManager.StartScoreRefresh(e, playerTeam);
                });

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null unit clears the sprite; a missing sprite widget is ignored.
    /// </summary>
    private void SetSprite(UI2DSprite unitSprite, Common.GameObject unit)
    {
        if (unitSprite)
        {
            if (unit != null)
                unitSprite.sprite2D = UnitExtensions.GetUnitAvatar(unit.Stats.name, avatarType);
            else
                unitSprite.sprite2D = null;
        }
    }
}
