/*
 * Declares the callback signature used to deliver friends event data to listeners.
 */
namespace ZALVITIA.events
{
	public delegate void FriendsEvent(FriendsEventData eData);
}
