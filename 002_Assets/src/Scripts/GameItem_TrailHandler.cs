/*
 * Empty GameItem subclass adding no behaviour beyond its base class.
 */
using UnityEngine;

public class GameItem_TrailHandler : GameItem {

	public GameItem_TrailHandler() {}
}
