// Stand-in for the outside LEGO state service: an HTTP server on 127.0.0.1 answering the game's SOAP calls
// ("isuserloggedin" with the user name it was started with, "savegame" whose last save it keeps) and code
// validation, which it always refuses: a code is a proof of purchase and none is valid here.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

public class StateServiceServer
{
	public const string SoapNamespace = "http://stateservice/";
	readonly HttpListener listener = new HttpListener();
	readonly string userName;
	public string LastSave { get; private set; }

	public StateServiceServer(int port, string userName)
	{
		this.userName = userName ?? "";
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	public void Start()
	{
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		listener.Close();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			try { Reply(context); }
			catch (Exception) { }	// a request cut off by Stop() fails that request only
		}
	}

	void Reply(HttpListenerContext context)
	{
		string reply;
		try { reply = Answer(context.Request); }
		catch (Exception e) { context.Response.StatusCode = 500; reply = e.Message; }
		byte[] bytes = Encoding.UTF8.GetBytes(reply);
		context.Response.ContentType = "text/xml; charset=utf-8";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	string Answer(HttpListenerRequest request)
	{
		string path = request.Url.AbsolutePath;
		if (path.StartsWith("/validatecode"))
		{
			Console.WriteLine("state service: code refused");
			return "<ValidationResult>0</ValidationResult>";
		}
		if (path == "/lastsave")
			return LastSave ?? "";

		XmlDocument envelope = new XmlDocument();
		envelope.XmlResolver = null;
		using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			envelope.LoadXml(reader.ReadToEnd());
		XmlElement call = null;
		foreach (XmlNode node in envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].ChildNodes)
			if (call == null && node is XmlElement) call = (XmlElement)node;
		string result = "";
		switch (call.LocalName)
		{
			case "isuserloggedin":
				Console.WriteLine("state service: isuserloggedin -> '" + userName + "'");
				result = "<username>" + SecurityElement.Escape(userName) + "</username>";
				break;
			case "savegame":
				LastSave = call["saveData", SoapNamespace] == null ? "" : call["saveData", SoapNamespace].InnerText;
				Console.WriteLine("state service: save kept (" + LastSave.Length + " characters)");
				break;
		}
		return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
			+ "<" + call.LocalName + "Response xmlns=\"" + SoapNamespace + "\"><" + call.LocalName + "Result>" + result
			+ "</" + call.LocalName + "Result></" + call.LocalName + "Response></soap:Body></soap:Envelope>";
	}
}
