using System;
using Messages;


namespace Common {
/// <summary>
/// An event that occurs during the playback of a <see cref="SimulationLogger"/>
/// </summary>
public class SimulationEvent : EventArgs {
	/// <summary>
	/// Type names stored in the type field; listeners compare against these strings.
	/// </summary>
	public const string UNIT_SPAWNED = "UnitSpawned";
	public const string UNIT_DESTROYED = "UnitDestroyed";
	/// <summary>
	/// The constant name says launched singular-plural differently than its value; compare with the
	/// value.
	/// </summary>
	public const string POWERUP_LAUNCHED = "PowerupsLaunched";
	public const string TERMINATED = "Terminated";
	public const string INVOKER_FRACTION_DAMAGED = "InvokerFractionDamaged";

	/// <summary>
	/// Command that created this event - null if its an environnement simulation event
	/// </summary>
	public PlayerCommand serverCommand;

	/// <summary>
	/// The type of event that occurs
	/// </summary>
	public string type;

	/// <summary>
	/// Gets or sets the unit that created the event.
	/// </summary>
	/// <value>The attacker.</value>
	public GameObject attacker;

	/// <summary>
	/// Gets or sets the target of the attacker
	/// </summary>
	/// <value>The target.</value>
	public GameObject target;
}
}
