// Stand-in for the game's support server, which cannot run here: an HTTP listener on localhost at a free port,
// started in-process. It writes each report it receives to the console, keeps the last one, and answers each
// with a new support ID.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class SupportServer
{
	public string URL;
	public string LastReport;
	public string LastID;
	private HttpListener _listener = new HttpListener();

	public SupportServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		URL = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		_listener.Prefixes.Add(URL);
		_listener.Start();
		new Thread(Serve){ IsBackground = true }.Start();
	}

	private void Serve()
	{
		while(true)
		{
			HttpListenerContext context = _listener.GetContext();
			using(StreamReader reader = new StreamReader(context.Request.InputStream))
			{
				LastReport = reader.ReadToEnd();
			}
			LastID = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
			Console.WriteLine("Support server received a report, answered " + LastID + ":" + Environment.NewLine + LastReport);
			byte[] reply = Encoding.UTF8.GetBytes(LastID);
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
		}
	}
}
