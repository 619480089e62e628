/// <summary>
/// Outcome of a boss's wait for the cuffs: still waiting, or timed out.
/// </summary>
public enum WaitingForCuffsStatus
{
	Waiting,
	Timeout
}
