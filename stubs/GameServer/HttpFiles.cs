// Game-server stand-in: the HTTP side, Player.IO's game file system. GET /<name> answers the file
// <name> of the GameFS folder (the game's bgsettings.txt, quests.xml); the studio's web back-end
// (WebBackend.cs) answers its paths; 404 for anything else.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace GameServer
{
	public class HttpFiles
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly string m_folder;
		private readonly WebBackend m_web = new WebBackend();

		public HttpFiles(int port, string folder)
		{
			m_folder = folder;
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			m_listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context = m_listener.GetContext();
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Log.Write("http " + context.Request.Url.AbsolutePath + " failed: " + e.Message);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
			string path = Path.Combine(m_folder, name);
			HttpListenerResponse response = context.Response;
			if (m_web.Answer(context)) { return; }

			// Only plain file names straight inside the folder.
			bool known = context.Request.HttpMethod == "GET" && name.Length > 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 &&
				name != ".." && File.Exists(path);
			if (!known)
			{
				response.StatusCode = 404;
				Log.Write("http " + context.Request.HttpMethod + " /" + name + " -> 404");
				return;
			}

			byte[] body = File.ReadAllBytes(path);
			response.StatusCode = 200;
			response.ContentType = name.EndsWith(".xml") ? "application/xml" : name.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			Log.Write("http GET /" + name + " -> 200 (" + body.Length + " bytes)");
		}
	}
}
