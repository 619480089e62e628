//The ability an action area asks of the player's hero items
public enum EActionType
{
	JUMP,
	CLIMB,
	SHOOT,
	MELEE
}
