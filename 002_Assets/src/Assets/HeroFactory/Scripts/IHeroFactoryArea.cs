using UnityEngine;

//The custom behaviour of a hero factory area (carousel, level select, consoles, R&D), driven by its GameItem_HeroFactoryArea
public interface IHeroFactoryArea
{
	void setArea(GameItem_HeroFactoryArea _area);
	void setPlayer(GameObject player);
	void activeUpdate();
	void activate();
	void deactivate();
	void onTriggerEnter(GameObject objectCollidedWith);
	void onTriggerExit();
}
