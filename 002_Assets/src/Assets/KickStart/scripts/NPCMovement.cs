// How an NPC moves: on the ground plane (XZ) or freely, flying or swimming (XYZ).
public enum NPCMovement
{
	XZ,
	XYZ
}
