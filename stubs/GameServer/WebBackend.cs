// Game-server stand-in: the studio's web back-end and the analytics collector, on the HTTP port
// beside the game files. The game names their hosts in its URLs (game-config.example,
// content.example, www.studio-backend.example, www.google-analytics.com); the engine stand-in sends
// them here when GAME_WEB_HOSTS maps them (e.g. GAME_WEB_HOSTS=*=127.0.0.1:8185). Any host, by path:
//   /config/pathfinder/config.xml            Wyvern's scenarios: the file web/config.xml
//   /config/pathfinder/publishuser.php?id=&name=&fbid=   stores the user
//   /config/pathfinder/getcoins.php?userid=  {"pending_coins":N}, the coins granted to that user
//                                            since it last asked (each grant is handed out once)
//   /grantcoins?userid=&coins=               the stand-in's own: grants coins to a user id
//   /config/pathfinder/getachievements.php   the achievement list: the file web/achievements.json
//   /config/pathfinder/achievements/achievements.zip   the list's images, one blank PNG each
//   /collect?...                             an analytics hit: recorded and logged
//   /hits                                    the stand-in's own: the hits recorded, one a line
//   /xsolla/payment_golf.php?action=get_xsolla_token&user_id=   a new payment token for that user
//   /xsolla/payment_golf.php?action=check_payment_complete&user_id=   {"transactions":[]}: nobody
//                                            pays here, so no payment ever completes
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	public class WebBackend
	{
		private readonly string m_folder = Path.Combine(AppContext.BaseDirectory, "web");
		private readonly object m_gate = new object();
		// user id -> name and facebook id, as published.
		private readonly Dictionary<string, string> m_users = new Dictionary<string, string>();
		// user id -> coins granted and not yet handed out.
		private readonly Dictionary<string, int> m_pendingCoins = new Dictionary<string, int>();
		private readonly List<string> m_hits = new List<string>();
		// user id -> the payment tokens handed out.
		private readonly Dictionary<string, List<string>> m_tokens = new Dictionary<string, List<string>>();

		/// <summary>Answers a back-end path; false when the path is none of them.</summary>
		public bool Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			var query = context.Request.QueryString;
			lock (m_gate)
			{
				if (path.EndsWith("/config.xml")) { Send(context, "application/xml", File.ReadAllBytes(Path.Combine(m_folder, "config.xml"))); }
				else if (path.EndsWith("/publishuser.php"))
				{
					m_users[query["id"] ?? ""] = query["name"] + " " + query["fbid"];
					Log.Write("web: user " + query["id"] + " published as \"" + query["name"] + "\" (" + m_users.Count + " users)");
					Send(context, "text/plain", "OK");
				}
				else if (path.EndsWith("/getcoins.php"))
				{
					int coins;
					m_pendingCoins.TryGetValue(query["userid"] ?? "", out coins);
					m_pendingCoins.Remove(query["userid"] ?? "");
					Log.Write("web: " + coins + " coins handed to " + query["userid"]);
					Send(context, "application/json", "{\"pending_coins\":" + coins + "}");
				}
				else if (path == "/grantcoins")
				{
					int coins, had;
					int.TryParse(query["coins"], out coins);
					m_pendingCoins.TryGetValue(query["userid"] ?? "", out had);
					m_pendingCoins[query["userid"] ?? ""] = had + coins;
					Log.Write("web: " + coins + " coins granted to " + query["userid"]);
					Send(context, "text/plain", "OK");
				}
				else if (path.EndsWith("/getachievements.php")) { Send(context, "application/json", File.ReadAllBytes(Path.Combine(m_folder, "achievements.json"))); }
				else if (path.EndsWith("/achievements.zip")) { Send(context, "application/zip", AchievementImages()); }
				else if (path == "/collect")
				{
					m_hits.Add(context.Request.Url.Query.TrimStart('?'));
					Log.Write("web: analytics hit " + m_hits.Count + ": " + query["t"] + " " + (query["cd"] ?? query["ec"] + "/" + query["ea"]) + " cid=" + query["cid"] + " av=" + query["av"]);
					Send(context, "image/gif", "");
				}
				else if (path == "/hits") { Send(context, "text/plain", string.Join("\n", m_hits)); }
				else if (path.EndsWith("/payment_golf.php")) { Payment(context, query["action"], query["user_id"] ?? ""); }
				else { return false; }
			}
			return true;
		}

		private void Payment(HttpListenerContext context, string action, string user)
		{
			if (action == "get_xsolla_token")
			{
				if (!m_tokens.ContainsKey(user)) { m_tokens[user] = new List<string>(); }
				string token = Guid.NewGuid().ToString("N");
				m_tokens[user].Add(token);
				Log.Write("web: payment token " + token + " for " + user + " (price " + context.Request.QueryString["price"] + ")");
				Send(context, "text/plain", token);
			}
			else if (action == "check_payment_complete")
			{
				Log.Write("web: payment check for " + user + ": unpaid");
				Send(context, "application/json", "{\"transactions\":[]}");
			}
			else
			{
				context.Response.StatusCode = 400;
				Log.Write("web: payment action " + action + " unknown");
			}
		}

		/// <summary>A zip with a blank PNG named after each image of the achievement list.</summary>
		private byte[] AchievementImages()
		{
			MemoryStream zip = new MemoryStream();
			using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				foreach (JsonElement achievement in JsonDocument.Parse(File.ReadAllText(Path.Combine(m_folder, "achievements.json"))).RootElement.EnumerateArray())
				{
					using (Stream entry = archive.CreateEntry(achievement.GetProperty("image").GetString() + ".png").Open())
					{
						entry.Write(File.ReadAllBytes(Path.Combine(m_folder, "blank.png")));
					}
				}
			}
			return zip.ToArray();
		}

		private static void Send(HttpListenerContext context, string type, string body)
		{
			Send(context, type + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
		}

		private static void Send(HttpListenerContext context, string type, byte[] body)
		{
			context.Response.StatusCode = 200;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			Log.Write("http " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> 200 (" + body.Length + " bytes)");
		}
	}
}
