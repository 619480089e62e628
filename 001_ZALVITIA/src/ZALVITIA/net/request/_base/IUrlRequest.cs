/*
 * Contract for a URL request with target, response, error text and progress, startable with or
 * without a fresh URL.
 */
using System;

namespace ZALVITIA.net.request._base
{
	public interface IUrlRequest
	{
		string Url{ get; set;}
		string ResponseText{ get; set;}
		string ErrorText{get; set;}
		float Progress{ get; }
		
		void startRequest(string _url);
		void startRequest();
	}	
}
