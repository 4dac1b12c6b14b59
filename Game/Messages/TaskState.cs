namespace Messages
{
    /// <summary>
    /// Where a SpawnBonusTask is in its life: waiting for its time, announced (the spot is shown
    /// while the bonus charges), then spawned. It travels as its int value.
    /// </summary>
    public enum TaskState
    {
        Waiting,
        Anticipated,
        Triggered
    }
}
