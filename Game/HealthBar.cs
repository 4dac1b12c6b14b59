/*
 * Health-bar variant of StatBar that supplies its colours from serialized fields. At most once per
 * simulation frame, it pushes the model's health as a fraction of its maximum, plus division marks
 * based on that maximum.
 */
using UnityEngine;


using CoreGame;

public class HealthBar : StatBar
{
    [SerializeField]
    private Color playerColor = new Color(0f, 0.95f, 1f);
    /// <summary>
    /// Each colour property just exposes its serialized field, so values set in the Inspector
    /// replace the defaults written here.
    /// </summary>
    public override Color PlayerColor { get { return playerColor; } protected set { playerColor = value; } }

    [SerializeField]
    private Color enemyColor  = new Color(1f, 0.06f, 0f);
    public override Color EnemyColor { get { return enemyColor; } protected set { enemyColor = value; } }

    [SerializeField]
    private Color divisionPlayerColor = new Color(0f, 0.95f, 1f);
    public override Color DivisionPlayerColor { get { return divisionPlayerColor; } protected set { divisionPlayerColor = value; } }

    [SerializeField]
    private Color divisionEnemyColor = new Color(1f, 0.06f, 0f);
    public override Color DivisionEnemyColor { get { return divisionEnemyColor; } protected set { divisionEnemyColor = value; } }

    [SerializeField]
    private Color lostPlayerColor = new Color(1f, 0f, 0f);
    public override Color LostPlayerColor { get { return lostPlayerColor; } protected set { lostPlayerColor = value; } }

    [SerializeField]
    private Color lostEnemyColor = new Color(1f, 0f, 0f);
    public override Color LostEnemyColor { get { return lostEnemyColor; } protected set { lostEnemyColor = value; } }

    [SerializeField]
    private Color gainedPlayerColor = new Color(1f, 1f, 1f);
    public override Color GainedPlayerColor { get { return gainedPlayerColor; } protected set { gainedPlayerColor = value; } }

    [SerializeField]
    private Color gainedEnemyColor = new Color(1f, 1f, 1f);
    public override Color GainedEnemyColor { get { return gainedEnemyColor; } protected set { gainedEnemyColor = value; } }

    /// <summary>
    /// Starts at -1 so the first simulation frame, including frame 0, always updates.
    /// </summary>
    private int lastFrameUpdated = -1;
    
    void Update()
    {
        var game = GameManager.Instance;
        if (!game)
            return;

        var frame = game.GetSimulation().GetFrame();
        // Several Unity frames can share one simulation frame, and skipping the repeats avoids
        // redoing the bar work.
        if (frame <= lastFrameUpdated)
            return;

        lastFrameUpdated = frame;

        if (model != null)
        {
            // A non-positive maximum shows an empty bar instead of dividing by it.
            AdjustCurrentValue(model.Stats.hp <= 0 ? 0f : (model.health / model.Stats.hp));
            AdjustDivisionBars(model.Stats.hp);

            GenericBar.NormalizeDepths();
        }
    }
}
