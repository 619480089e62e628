/*
 * Checks whether the user is signed in, skipping the network when the shared static flag already
 * says so, otherwise asking the state service and caching its answer.
 */
using UnityEngine;

using ZALVITIA.net.request;
using ZALVITIA.events;
using ZALVITIA.net.stateservice;
using ZALVITIA.application;

namespace ZALVITIA.net.stateservice
{
	public class IsUserSignedIn : AStateServiceRequest
	{
		public IsUserSignedIn ()
		{
			create ("isuserloggedin", null, null);
		}
		public override void execute ()
		{
			if (AStateServiceRequest.IsSignedIn)
			{
				fireUserIsLoggedIn(null);
			} else   this.request.startRequest();
				
			
		}
		
		protected override void ResponseSuccess(ZALVITIA.events.StateServiceEventData eData)
		{
			string username = eData.getVal("username");
			// An empty username means not signed in, and Username is only overwritten on a
			// non-empty reply.
			AStateServiceRequest.IsSignedIn = username!="";
			if (AStateServiceRequest.IsSignedIn){
				AStateServiceRequest.Username = username;
				fireUserIsLoggedIn(eData);
			} else  fireUserNotLoggedIn(eData);
			
			base.ResponseSuccess(eData);
		}
	}
}
