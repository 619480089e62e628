/*
 * Wraps state-service requests behind callbacks: a lazily created instance starts each request,
 * and its success or failure listener calls one of the two delegates the caller passes. Sign-in
 * and code checks use request classes, while saving builds a SOAP envelope on a temporary
 * GameObject carrying UnityUrlRequest, sends it to the configured state-service address, and
 * destroys that object once either outcome arrives.
 */
using UnityEngine;
using System.Xml;
using ZALVITIA.application;
using ZALVITIA.events;
using ZALVITIA.net.request;
using ZALVITIA.net.request._base;
using ZALVITIA.net.stateservice;

// the game's calls to the LEGO state service: sign-in, code validation and game saves
public class LegoAPI
{
	public delegate void ReturnFunction();
	
	private static LegoAPI instance;
	public static LegoAPI Instance
	{
		get
		{
			if (instance == null) instance = new LegoAPI();
			return instance;
		}
	}
	
	public void checkLogIn(ReturnFunction signedIn, ReturnFunction notSignedIn)
	{
		IsUserSignedIn request = new IsUserSignedIn();
		request.setListeners(delegate(StateServiceEventData eData) {
				if (Debug.isDebugBuild) Debug.Log("Signed in as " + AStateServiceRequest.Username);
				signedIn();
			},
			delegate(StateServiceEventData eData) {
				if (Debug.isDebugBuild) Debug.Log("Not signed in");
				notSignedIn();
			});
		request.execute();
	}
	
	public void ValidateCode(string code, ReturnFunction onValid, ReturnFunction onInvalid)
	{
		ZALVITIA.net.stateservice.ValidateCode request = new ZALVITIA.net.stateservice.ValidateCode(code);
		request.setListeners(delegate(StateServiceEventData eData) {
				if (Debug.isDebugBuild) Debug.Log("Code validation result: " + request.ValidationResult);
				// Only a result above zero counts as valid; a result of zero or below and a failed
				// call both end in onInvalid.
				if (request.ValidationResult > 0) onValid(); else onInvalid();
			},
			delegate(StateServiceEventData eData) { onInvalid(); });
		request.execute();
	}
	
	public void SaveGame(XmlDocument saveXml, ReturnFunction onSaved, ReturnFunction onFailed)
	{
		// The request is a component, so it needs a host object; each outcome destroys it after
		// calling back.
		GameObject go = new GameObject();
		UnityUrlRequest request = go.AddComponent<UnityUrlRequest>();
		request.Envelope = new SOAPEnvelope("savegame", ApplicationSettings.STATESERVICE_SOAP_METHOD_XMLNS);
		request.Envelope.SendParams["saveData"] = FacadeManager.Instance.stringFromXML(saveXml);
		request.CallSuccess += delegate(StateServiceEventData eData) {
			if (onSaved != null) onSaved();
			Object.Destroy(go);
		};
		request.CallFailed += delegate(StateServiceEventData eData) {
			if (Debug.isDebugBuild) Debug.LogWarning("Game save failed: " + eData.ErrorText);
			if (onFailed != null) onFailed();
			Object.Destroy(go);
		};
		request.startRequest(ApplicationSettings.STATESERVICE_URL);
	}
}
