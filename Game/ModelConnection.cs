using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Binds a view (a pooled character, tower or bonus prefab) to its simulation object: each view
/// event the model dispatches (OnViewStart, OnViewAttack …) is sent as a message to this
/// GameObject, whose view components handle it. The chain numbers and main power type are set on
/// the prefab and tell the views which powerups of the unit they show (powerupChainNumber to
/// powerupChainLast).
/// </summary>
public class ModelConnection : MonoBehaviour
{
	public Common.PowerType mainPowerType = Common.PowerType.Active;
	public int powerupChainNumber;
	public int powerupChainLast;
	public int autoChainNumber;
	/// <summary>
	/// Set on prefabs whose powerup may be deployed with no target in range: the HUD button then
	/// does not show the "no targets" state.
	/// </summary>
	public bool allowDeployIfNoTargets;

	// The bound views. A game mode may renumber its invokers after their views are bound (an
	// invoker takes its player's connection id), so a view is found by its model's current id.
	static List<ModelConnection> connections = new List<ModelConnection>();

	public Common.GameObject model { get; private set; }

	/// <summary>
	/// The view bound to the simulation object with this id, active or not, or null.
	/// </summary>
	internal static ModelConnection Find(int gameObjectId)
	{
		return connections.FirstOrDefault(connection => connection && connection.model != null && connection.model.gameObjectId == gameObjectId);
	}

	/// <summary>
	/// Forgets every binding, for a new battle's simulation.
	/// </summary>
	internal static void Clear()
	{
		connections.Clear();
	}

	public void SetModel(Common.GameObject newModel)
	{
		Unbind();
		model = newModel;
		model.OnEvent += OnModelEvent;
		connections.Add(this);
	}

	/// <summary>
	/// Unbinds the view and hands it back to the pool, inactive.
	/// </summary>
	public void Remove()
	{
		Unbind();
		gameObject.SetActive(false);
	}

	void Unbind()
	{
		if (model == null)
			return;
		model.OnEvent -= OnModelEvent;
		connections.Remove(this);
		model = null;
	}

	/// <summary>
	/// The score particle for the destruction of a team's object: it flies from this view to the
	/// score counter of the other side (the enemy's counter when team is the player's), drawn by the
	/// menu camera. Nothing is launched without both cameras or an active counter.
	/// </summary>
	public void LaunchScoreParticle(Common.PlayerTeam team)
	{
		bool enemy = team == GameManager.Instance.GetPlayerTeam();
		Camera cameraMenu = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
		Camera cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);
		if (!cameraMenu || !cameraGame)
			return;

		Vector3 posViewport = cameraGame.WorldToViewportPoint(transform.position);
		posViewport.z = -cameraMenu.transform.position.z;
		MinionDeployParticle target = FindObjectsOfType<MinionDeployParticle>().FirstOrDefault(o => o.enemy == enemy);
		if (target && target.target.gameObject && target.target.gameObject.activeInHierarchy)
			target.DeployParticle(cameraMenu.ViewportToWorldPoint(posViewport), 1, null, null);
	}

	void OnModelEvent(object sender, Common.ViewEventArgs args)
	{
		gameObject.SendMessage(args.type, args, SendMessageOptions.DontRequireReceiver);
	}

	void OnDestroy()
	{
		Unbind();
	}
}
