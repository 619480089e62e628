// Stand-in for the outside LEGO state service: starts it on 127.0.0.1.  Usage: StateService [port] [userName]
using System;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
		string user = args.Length > 1 ? args[1] : "";
		StateServiceServer server = new StateServiceServer(port, user);
		server.Start();
		Console.WriteLine("state service on http://127.0.0.1:" + port + "/ for " + (user == "" ? "no signed-in user" : "user '" + user + "'") + "; Ctrl+C stops it");
		Thread.Sleep(Timeout.Infinite);
	}
}
