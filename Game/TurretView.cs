/*
 * Places a turret tower on its lane before the shared tower setup runs, adding a bounded random z
 * offset unless spawnCentered is set. When the spawning powerup sets keepZ, it then moves the
 * turret next to its spawner's z.
 */
using UnityEngine;
using InGame.Utils;
using CoreGame;
using Common;
using GameUtils = CoreGame.GameUtils;

public class TurretView : TowerView
{
    internal const float SPAWN_Z_RANGE = 3.0f;
    internal const float SPAWNED_FROM_Z_RANGE = 1f;

    public bool spawnCentered;
    
    public new void OnViewStart(ViewEventArgs args)
    {
        model = args.target;
        // Start runs here, so base.OnViewStart sees started as true and does not run it again.
        if (!started) Start();

        var pos = GameUtils.GetPosition(GameManager.Instance.Globals, model.posx, model.lane);
        if(!spawnCentered)
        {
            // The offset is clamped to plus or minus SPAWN_Z_RANGE, so a draw of 3.7 becomes 3.
            var z = UnityUtils.RandomNormal(SPAWN_Z_RANGE / 2.0f);
            if (Mathf.Abs(z) > SPAWN_Z_RANGE)
                z = SPAWN_Z_RANGE * Mathf.Sign(z);
            pos.z += z;
        }
       
        transform.position = pos;

        hintViewer = GetComponent<HintViewer>();
        if (hintViewer)
        {
            hintViewer.Init(model);
        }

        base.OnViewStart(args);
    }

    public new void OnViewSpawnedFrom(ViewEventArgs args)
    {
        base.OnViewSpawnedFrom(args);

        // The spawner parameter holds the spawner's object id; keepZ is read from the spawner's
        // powerup for args.powerType and defaults to false.
        if (args.parameters.ContainsKey("spawner"))
        {
            UnityEngine.GameObject spawner = GameUtils.FindUnityGameObject((int)args.parameters["spawner"]);
            ModelConnection spawnerConnection = (spawner == null) ? null : spawner.GetComponent<ModelConnection>();

            if(spawnerConnection && spawnerConnection.model != null && spawnerConnection.model.PowerupComponent != null)
            {
                Messages.UnitPower unitPower = spawnerConnection.model.PowerupComponent.GetPowerup(args.powerType);

                if (unitPower != null && Parameter.ParseBool(unitPower.parameters, "keepZ", false))
                {
                    // Centred turrets take the spawner's z exactly, and others add an offset
                    // clamped to plus or minus 1.
                    var z = !spawnCentered ? UnityUtils.RandomNormal(SPAWNED_FROM_Z_RANGE * 0.5f) : 0.0f;
                    if (Mathf.Abs(z) > SPAWNED_FROM_Z_RANGE)
                        z = SPAWNED_FROM_Z_RANGE * Mathf.Sign(z);

                    Vector3 spawnPosition = transform.position.WithZ(spawner.transform.position.z + z);

                    transform.position = spawnPosition;
                }
            }
        }
    }
}
