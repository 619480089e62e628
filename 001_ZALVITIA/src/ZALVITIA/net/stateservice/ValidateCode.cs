/*
 * Sends a code to the validation URL through a hidden Unity request component and stores the
 * integer ValidationResult from a successful reply, forwarding the event data to listeners set via
 * setListeners.
 */
using UnityEngine;
using ZALVITIA.net.request;
using ZALVITIA.events;
using ZALVITIA.net.stateservice;
using ZALVITIA.application;

namespace ZALVITIA.net.stateservice
{
	public class ValidateCode
	{
		/// <summary>
		/// Static, so changing ServiceUrl affects every instance's next execute call.
		/// </summary>
		protected static string serviceUrl = ZALVITIA.application.ApplicationSettings.CODE_VALIDATION_URL;
		public static string ServiceUrl{
			get{
				return serviceUrl;
			}
			set{
				serviceUrl=value;
			}
		}
		
		protected ZALVITIA.net.request.UnityUrlRequest request
;
		
		protected ZALVITIA.events.StateServiceEvent responseSuccessEvent;
		protected ZALVITIA.events.StateServiceEvent responseFailureEvent;
		
		/// <summary>
		/// Keeps -77 until a successful response overwrites it.
		/// </summary>
		public int ValidationResult = -77;
		public string Code = "";

		public ValidateCode(string code)
		{
			Code = code;
			GameObject go = new GameObject(); //request needs to be a monobehaviour but no need to have it added to scene. 
			this.request = go.AddComponent ("UnityUrlRequest") as  ZALVITIA.net.request.UnityUrlRequest;
			this.request.Url = ServiceUrl + code;
			this.request.IsEncrypted = false;
			this.request.CallSuccess += ResponseSuccess;
			this.request.CallFailed += ResponseFailure;
			
		}
		
		/// <summary>
		/// Call before execute; either listener may be null and is then skipped.
		/// </summary>
		public void setListeners (ZALVITIA.events.StateServiceEvent successEvent, ZALVITIA.events.StateServiceEvent failureEvent){
			responseSuccessEvent = successEvent;
			responseFailureEvent = failureEvent;
		}

		public void execute()
		{
		
			if (ZALVITIA.application.ApplicationSettings.DO_DEBUG) Debug.Log ("executing...");
			// Rebuilds the URL from the current ServiceUrl and Code, so changes made after
			// construction apply here.
			this.request.startRequest ( ServiceUrl + Code);
		}
		
		
		protected void ResponseSuccess(ZALVITIA.events.StateServiceEventData eData)
		{
			ValidationResult = eData.getValAsInt("ValidationResult");
			
			if (responseSuccessEvent!=null) responseSuccessEvent(eData);
		}
		
		protected void ResponseFailure(ZALVITIA.events.StateServiceEventData eData)
		{
			if (responseFailureEvent!=null) responseFailureEvent(eData);
		}
		
		
		protected void clean ()
		{
			// Clears only this reference.
			this.request = null;
		}
	}
}
