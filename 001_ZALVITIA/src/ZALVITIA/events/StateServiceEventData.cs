/*
 * Carries the result of a state service call to its listeners: error text, raw response text, and
 * a string map of values read from the response.
 */
using System.Collections.Generic;

namespace ZALVITIA.events
{
	public class StateServiceEventData : IEventData
	{
		private string errorText = "";
		public string ErrorText{
			get{ return errorText;}
			set{errorText=value;}
		}
		private string responseText = "";
		public string ResponseText{
			get{ return responseText;}
			set{responseText=value;}
		}
		
		private Dictionary<string, string> data;
		public Dictionary<string, string> Data{
			get{ 
				// The map is created on first read, so setVal and getVal work even when nothing
				// was assigned, and after Data is set to null.
				if (data==null) data = new Dictionary<string, string>();
				return data;
			}
			set{data=value;}
		}
		
		public void setVal(string key, string obj){
			Data[key] = obj;
		}
		
		// a missing key reads as empty
		public string getVal (string key){
			string val;
			return Data.TryGetValue(key, out val) && val!=null ? val : "";
		}
		
		public int getValAsInt (string key){
			int val;
			// Falls back to 0 for a missing or non-integer value, e.g. "12a" gives 0.
			return int.TryParse(getVal(key), out val) ? val : 0;
		}
	}
}
