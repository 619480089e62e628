using UnityEngine;

// A character that carries hero items as weapons on its connectors.
public interface IArmsBearer
{
	HeroItem leftFootHeroItem { get; set; }
	HeroItem rightFootHeroItem { get; set; }
	HeroItem longRangedHeroItem { get; set; }
	HeroItem shortRangedHeroItem { get; set; }
	GameObject longRangedMuzzleFlash { get; set; }
	GameObject shortRangedMeleeTrail { get; set; }
	/// <summary>
	/// An int, so the wait is in whole frames.
	/// </summary>
	int muzzleFlashWaitFrames { get; set; }
}
