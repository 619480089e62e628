/*
 * Builds a SOAP request body and its HTTP headers, and extracts the result from a matching SOAP
 * response. The constructor records the method name and namespace and adds a UTF-8 XML content
 * type, then callers fill SendParams, whose entries become child elements of the method element.
 * getResult parses a reply and returns the inner XML of the method's Result element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace ZALVITIA.net.request._base
{
	public class SOAPEnvelope
	{
		private string soapMethod = "";
		public string SOAPMethod{
			get{ return soapMethod;}
			set{soapMethod=value;}
		}
		private string soapMethodXmlns = "";
		public string SOAPMethodXmlns{
			get{ return soapMethodXmlns;}
			set{soapMethodXmlns=value;}
		}
		
		
		private Hashtable headers;
		public Hashtable Headers{
			get{ 
				if (headers==null) headers = new Hashtable();
				// Content-Length counts UTF-8 bytes, not characters, so a parameter value like "é"
				// adds 2, and it is refreshed on each read rather than stored once.
				headers["Content-Length"] = ""+ getBytes().Length;
				return headers;}
			set{headers=value;}
		}
		
		private Dictionary<string, string> sendParams;
		public Dictionary<string, string> SendParams{
			get{ 
				if (sendParams==null) sendParams = new Dictionary<string, string>();
				return sendParams;
			}
			set{sendParams = value;}
		}
		
		
		public SOAPEnvelope (string _soapMethod, string _soapMethodXmlns){
			SOAPMethod = _soapMethod;
			SOAPMethodXmlns = _soapMethodXmlns;
			
			addHeader("Content-Type", "text/xml; charset=utf-8;");
		}
		
		public void addHeader(string name, string value){
			// Goes through the Headers property, so every call also re-serializes the envelope to
			// refresh Content-Length.
			if (Headers.ContainsKey(name)) Headers[name]=value; else Headers.Add(name, value);
		}
		
		public override string ToString ()
		{
			string start = 	"<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine +
							"<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" >"+Environment.NewLine+ 
							"<soap:Body>"+Environment.NewLine;
		
			string end = 	"</soap:Body>" + Environment.NewLine + 
							"</soap:Envelope>";
			
			string wss = start + Tag(soapMethod, "xmlns", soapMethodXmlns) + Environment.NewLine;
			// Values are XML-escaped by TagElement, while keys are written as element names
			// unchanged, in the dictionary's enumeration order.
			foreach (string key in SendParams.Keys)  wss += TagElement(key, SendParams[key]) +Environment.NewLine;	
			wss += TagEnd(soapMethod) + Environment.NewLine;
			wss += end;
			
			return wss;
		}
		
		
		public byte[] getBytes(){
			return Encoding.UTF8.GetBytes(ToString());
		}
		
		public string getResult (string soapResponse){
			string ret="";
			try {
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external resources referenced by the
				// response.
				doc.XmlResolver = null;
	  			doc.LoadXml( soapResponse);
	
	  			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
	
	  			nsmgr.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
	  			nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
	  			nsmgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
	  			nsmgr.AddNamespace("si", ZALVITIA.application.ApplicationSettings.STATESERVICE_SOAP_METHOD_XMLNS);
	 			// For SOAPMethod "Foo" this becomes
	 			// /soap:Envelope/soap:Body/si:FooResponse/si:FooResult, with si bound to the state
	 			// service namespace from application settings.
	 			string xpath = "/soap:Envelope/soap:Body/si:"+this.SOAPMethod+"Response/si:"+this.SOAPMethod+"Result";
	
	  			XmlNode n = doc.SelectSingleNode(xpath, nsmgr);
	  			ret = (n==null)? "": n.InnerXml;
			} catch  {
				ret="";
			} 
			
			return ret;
		
		}

		private string Tag (string element){
			return "<"+element+">";
		}
		private string Tag (string element , string attName, string attVal){
			return "<"+element+" "+attName+"=\""+attVal+"\">";
		}
		private string TagEnd (string element){
			return "</"+element+">";
		}
		private string TagElement(string element, string value){
			return Tag(element) + System.Security.SecurityElement.Escape(value) + TagEnd(element);
		}
	}
}
