/*
 * Shows a unit's shield as a StatBar. The serialized colours below are exposed through the base
 * class colour properties. Update runs once per simulation frame, computes the shield fraction and
 * its scale, and passes both to the base bar.
 */
using Common;
using Messages;
using UnityEngine;

public class ShieldBar : StatBar 
{
    [SerializeField]
    private Color playerColor = new Color(0.3f, 0.6f, 0.9f);

    [SerializeField]
    private Color enemyColor = new Color(0.3f, 0.6f, 0.9f);

    [SerializeField]
    private Color divisionPlayerColor = new Color(0, 0.95f, 1);

    [SerializeField]
    private Color divisionEnemyColor = new Color(1, 0.06f, 0);

    [SerializeField]
    private Color lostPlayerColor = new Color(1, 0, 0);

    [SerializeField]
    private Color lostEnemyColor = new Color(1, 0, 0);

    [SerializeField]
    private Color gainedPlayerColor = new Color(1, 1, 1);

    [SerializeField]
    private Color gainedEnemyColor = new Color(1, 1, 1);

    /// <summary>
    /// Holds the last simulation frame drawn. Starting at -1 lets frame 0 through.
    /// </summary>
    int lastFrameUpdated = -1;

    public override Color PlayerColor
    {
        get { return this.playerColor; }
        protected set { this.playerColor = value; }
    }

    public override Color EnemyColor
    {
        get { return this.enemyColor; }
        protected set { this.enemyColor = value; }
    }

    public override Color DivisionPlayerColor
    {
        get { return this.divisionPlayerColor; }
        protected set { this.divisionPlayerColor = value; }
    }

    public override Color DivisionEnemyColor
    {
        get { return this.divisionEnemyColor; }
        protected set { this.divisionEnemyColor = value; }
    }

    public override Color LostPlayerColor
    {
        get { return this.lostPlayerColor; }
        protected set { this.lostPlayerColor = value; }
    }

    public override Color LostEnemyColor
    {
        get { return this.lostEnemyColor; }
        protected set { this.lostEnemyColor = value; }
    }

    public override Color GainedPlayerColor
    {
        get { return this.gainedPlayerColor; }
        protected set { this.gainedPlayerColor = value; }
    }

    public override Color GainedEnemyColor
    {
        get { return this.gainedEnemyColor; }
        protected set { this.gainedEnemyColor = value; }
    }

    void Update()
    {
        var gm = GameManager.Instance;
        if (!gm) return;
        int frame = gm.GetSimulation().GetFrame();
        // Skips repeated Update calls within one simulation frame.
        if (frame <= lastFrameUpdated) return;

        lastFrameUpdated = frame;

        if (model != null)
        {
            var shieldComp = this.model.ShieldComponent;
            if (shieldComp != null)
            {
                // The stat maximum is the scale while the shield fits within it. Without a shield
                // stat, or when the shield exceeds it, the larger of the current shield and hp is
                // used. For example, stat shield 0, shield 30 and hp 100 give a total of 100 and a
                // fraction of 0.3.
                var shieldTotal = model.Stats.shield > 0 && shieldComp.shield <= model.Stats.shield ?
                    model.Stats.shield : Mathf.Max(shieldComp.shield, (float)model.Stats.hp);
                // A non-positive shield reads as 0, so the division only runs when the shield, and
                // therefore the total, is positive.
                var shieldPercentage = shieldComp.shield <= 0 ? 0 : shieldComp.shield / shieldTotal;
                
                AdjustCurrentValue(shieldPercentage);
                // Division marks are scaled against the same total used for the fraction.
                AdjustDivisionBars(shieldTotal);
                NormalizeDepths();
            }
        }
    }
}
