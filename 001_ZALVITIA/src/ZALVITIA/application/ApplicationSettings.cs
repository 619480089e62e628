namespace ZALVITIA.application
{
	public static class ApplicationSettings
	{
		// Addresses of the state service; the web service facade sets them from the XML data (webServiceFacade.stateServiceUrl, codeValidationUrl).
		public static string STATESERVICE_URL = "";
		public static string CODE_VALIDATION_URL = "";
		public static string STATESERVICE_SOAP_METHOD_XMLNS = "http://stateservice/";
		public static bool DO_DEBUG = false;
	}
}
