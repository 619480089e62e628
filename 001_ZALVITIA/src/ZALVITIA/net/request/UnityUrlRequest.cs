/*
 * Runs one HTTP request on a coroutine through Unity's WWW class. It posts the SOAP envelope when
 * one is set and sends a plain GET otherwise. When the response arrives, an error raises
 * CallFailed with the error text. Otherwise the result's XML elements are copied into a
 * StateServiceEventData and CallSuccess is raised. A result that is not well-formed XML is also
 * reported through CallFailed.
 */
using System.Collections;
using System.Xml;
using UnityEngine;
using ZALVITIA.events;
using ZALVITIA.net.request._base;

namespace ZALVITIA.net.request
{
	// request needs to be a monobehaviour so it can run its coroutine
	public class UnityUrlRequest : MonoBehaviour, IUrlRequest
	{
		private string url = "";
		public string Url{
			get{ return url;}
			set{url=value;}
		}
		private string responseText = "";
		public string ResponseText{
			get{ return responseText;}
			set{responseText=value;}
		}
		private string errorText = "";
		public string ErrorText{
			get{ return errorText;}
			set{errorText=value;}
		}
		public float Progress{
			// Reads 0 until startRequest has created the WWW object.
			get{ return www==null ? 0 : www.progress;}
		}
		
		public bool IsEncrypted = true;
		// when set the request is posted as a SOAP call and its result read from the response envelope
		public SOAPEnvelope Envelope;
		
		public event StateServiceEvent CallSuccess;
		public event StateServiceEvent CallFailed;
		
		private WWW www;
		
		public void startRequest(string _url){
			Url = _url;
			startRequest();
		}
		
		public void startRequest(){
			if (Debug.isDebugBuild) Debug.Log("UnityUrlRequest: " + Url);
			// With an envelope, passing the body bytes and headers makes WWW send a POST.
			www = Envelope==null ? new WWW(Url) : new WWW(Url, Envelope.getBytes(), Envelope.Headers);
			StartCoroutine(waitForResponse());
		}
		
		private IEnumerator waitForResponse(){
			yield return www;
			
			StateServiceEventData eData = new StateServiceEventData();
			// A non-empty error ends the call here, so the response is never parsed.
			if (!string.IsNullOrEmpty(www.error)){
				ErrorText = eData.ErrorText = www.error;
				if (Debug.isDebugBuild) Debug.Log("UnityUrlRequest failed: " + ErrorText);
				if (CallFailed!=null) CallFailed(eData);
				yield break;
			}
			
			ResponseText = eData.ResponseText = www.text;
			string result = Envelope==null ? ResponseText : Envelope.getResult(ResponseText);
			try {
				// each element of the result becomes a value
				XmlDocument doc = new XmlDocument();
				// The single added root lets several sibling elements parse as one document, e.g.
				// "<a>1</a><b>2</b>" gives a=1 and b=2; text outside any element is skipped.
				doc.LoadXml("<result>" + result + "</result>");
				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
					if (node.NodeType==XmlNodeType.Element) eData.setVal(node.Name, node.InnerText);
			} catch (XmlException){
				ErrorText = eData.ErrorText = "unreadable response";
				if (CallFailed!=null) CallFailed(eData);
				yield break;
			}
			if (CallSuccess!=null) CallSuccess(eData);
		}
	}
}
