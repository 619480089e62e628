/*
 * Declares an empty event data class with no fields or methods.
 */
namespace ZALVITIA.events
{
	public class FriendsEventData
	{
	}
}
