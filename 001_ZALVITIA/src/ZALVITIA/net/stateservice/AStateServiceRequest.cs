/*
 * Base for state service calls. create builds a hidden UnityUrlRequest that posts a SOAP envelope
 * for the given method to STATESERVICE_URL, and routes the request's success and failure events
 * back to this class. Subclasses supply execute. On failure the not-logged-in listener is fired
 * and the request object is destroyed. Sign-in state and username are static, so every request
 * shares them.
 */
using UnityEngine;
using ZALVITIA.net.request;
using ZALVITIA.net.request._base;
using ZALVITIA.events;
using ZALVITIA.application;

namespace ZALVITIA.net.stateservice
{
	public abstract class AStateServiceRequest
	{
		private static bool isSignedIn = false;
		public static bool IsSignedIn{
			get{ return isSignedIn;}
			set{isSignedIn=value;}
		}
		private static string username = "";
		public static string Username{
			get{ return username;}
			set{username=value;}
		}
		
		protected UnityUrlRequest request;
		
		protected StateServiceEvent userIsLoggedInEvent;
		protected StateServiceEvent userNotLoggedInEvent;
		
		protected void create(string soapMethod, StateServiceEvent loggedInEvent, StateServiceEvent notLoggedInEvent)
		{
			setListeners(loggedInEvent, notLoggedInEvent);
			GameObject go = new GameObject(); //request needs to be a monobehaviour but no need to have it added to scene. 
			// The string form of AddComponent finds the component type by name; the as-cast gives
			// null if the result is not a UnityUrlRequest.
			request = go.AddComponent("UnityUrlRequest") as UnityUrlRequest;
			request.Url = ApplicationSettings.STATESERVICE_URL;
			request.Envelope = new SOAPEnvelope(soapMethod, ApplicationSettings.STATESERVICE_SOAP_METHOD_XMLNS);
			request.CallSuccess += ResponseSuccess;
			request.CallFailed += ResponseFailure;
		}
		
		public void setListeners(StateServiceEvent loggedInEvent, StateServiceEvent notLoggedInEvent)
		{
			userIsLoggedInEvent = loggedInEvent;
			userNotLoggedInEvent = notLoggedInEvent;
		}
		
		public abstract void execute();
		
		protected void fireUserIsLoggedIn(StateServiceEventData eData)
		{
			if (userIsLoggedInEvent!=null) userIsLoggedInEvent(eData);
		}
		
		protected void fireUserNotLoggedIn(StateServiceEventData eData)
		{
			if (userNotLoggedInEvent!=null) userNotLoggedInEvent(eData);
		}
		
		protected virtual void ResponseSuccess(StateServiceEventData eData)
		{
			// Base success handling only disposes of the request, so an override has to fire a
			// listener itself.
			clean();
		}
		
		protected virtual void ResponseFailure(StateServiceEventData eData)
		{
			if (ApplicationSettings.DO_DEBUG) Debug.Log("state service not answering: " + eData.ErrorText);
			// A transport or parse failure reaches callers as not logged in.
			fireUserNotLoggedIn(eData);
			clean();
		}
		
		protected void clean()
		{
			// Destroying the GameObject also removes the request component, and nulling the field
			// makes a second clean call do nothing.
			if (request!=null) Object.Destroy(request.gameObject);
			request = null;
		}
	}
}
