/*
 * Callback signature through which state service requests report success or failure data.
 */
namespace ZALVITIA.events
{
	public delegate void StateServiceEvent(StateServiceEventData eData);
}
