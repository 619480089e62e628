//What a projectile trigger does once it has been triggered as many times as it can
public enum TriggerDeactivation
{
	/// <summary>
	/// Destroy is the zero value, so an unset field of this type reads as Destroy.
	/// </summary>
	Destroy,
	Disable
}
