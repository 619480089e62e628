//The kinds of pickup that can be dropped at random (see PickupsFacade.spawnRandomPickups)
public enum PickupType
{
	SCORE,
	HEALTH
}
