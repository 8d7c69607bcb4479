// Stand-in for the game's web server (callback.php, getLeaders.php, reportPlayer.php): a plain HTTP server on 127.0.0.1, on a free port, keeping accounts, sessions, lobby players, lobby chat, reports and news in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Serves the game's web calls from memory: Start loads any saved accounts, binds an HttpListener
/// to a free loopback port found by briefly opening a TcpListener on port 0, retries on a new port
/// when starting fails (throwing after twelve failures), and runs serve on a background thread.
/// serve hands each request to answer on its own thread. answer merges the query and body fields,
/// routes them through handle under the sync lock so that accounts, sessions, lobby and chat change
/// one request at a time, and replies in plain text: 404 for an unknown path, or 500 with the
/// exception's message when handling throws. addAccount rewrites the whole accountsFile whenever
/// one is set.
/// </summary>
public static class GameServer {
	public class Account {
		public string login;
		public string password;
		public string nickname;
		public string country = "XX";
		public int honorPoints;
		public int motorBucks;
		public bool chatBanned;
	}

	public static Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	public static Dictionary<string, string> lobbyPlayers = new Dictionary<string, string>();
	public static List<string> chat = new List<string>();
	public static List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();
	public static string news = "No news today.";
	public static int maxChatLines = 30;
	/// The motor bucks a new account starts with: environment variable GAME_SERVER_STARTING_BUCKS, else 1000.
	public static int startingMotorBucks = int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_STARTING_BUCKS") ?? "1000");
	public static readonly object sync = new object();
	/// Milliseconds each answer takes, as a round trip to a remote web server does; 0 answers at once.
	public static int latency;
	/// A file keeping the accounts between runs, as the real server's database does, a line each:
	/// login, password, nickname, honor points and motor bucks, tab-separated. Null keeps them in memory only.
	public static string accountsFile;

	static Dictionary<string, string> sessions = new Dictionary<string, string>();
	static Dictionary<string, string> ipLogins = new Dictionary<string, string>();
	static HttpListener listener;
	static string _url;

	public static string url { get { return _url; } }

	/// Starts the server once per process and returns its address, e.g. "http://127.0.0.1:41234/".
	public static string Start() {
		if (listener != null) return _url;
		if (accountsFile != null && File.Exists(accountsFile)) {
			foreach (string line in File.ReadAllLines(accountsFile)) {
				string[] f = line.Split('\t');
				if (f.Length == 5) addAccount(f[0], f[1], f[2], int.Parse(f[3]), int.Parse(f[4]));
			}
		}
		for (int attempt = 0; ; attempt++) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + port + "/");
			try {
				l.Start();
			} catch (HttpListenerException) {
				if (attempt > 10) throw;
				continue;
			}
			listener = l;
			_url = "http://127.0.0.1:" + port + "/";
			break;
		}
		Thread t = new Thread(serve);
		t.IsBackground = true;
		t.Start(listener);
		return _url;
	}

	public static void Stop() {
		if (listener == null) return;
		listener.Close();
		listener = null;
		_url = null;
	}

	/// Forgets every account, session, lobby player, chat line and report, and answers at once again.
	public static void Reset() {
		lock (sync) {
			accounts.Clear();
			sessions.Clear();
			ipLogins.Clear();
			lobbyPlayers.Clear();
			chat.Clear();
			reports.Clear();
			news = "No news today.";
			latency = 0;
		}
	}

	public static Account addAccount(string login, string password, string nickname, int honorPoints, int motorBucks) {
		Account a = new Account();
		a.login = login;
		a.password = password;
		a.nickname = nickname;
		a.honorPoints = honorPoints;
		a.motorBucks = motorBucks;
		lock (sync) {
			accounts[login] = a;
			if (accountsFile != null) {
				List<string> lines = new List<string>();
				foreach (Account k in accounts.Values) lines.Add(k.login + "\t" + k.password + "\t" + k.nickname + "\t" + k.honorPoints + "\t" + k.motorBucks);
				File.WriteAllLines(accountsFile, lines);
			}
		}
		return a;
	}

	static void serve(object state) {
		HttpListener l = (HttpListener)state;
		while (l.IsListening) {
			HttpListenerContext ctx;
			try {
				ctx = l.GetContext();
			} catch (Exception) {
				return;
			}
			Thread t = new Thread(answer);
			t.IsBackground = true;
			t.Start(ctx);
		}
	}

	static void answer(object state) {
		HttpListenerContext ctx = (HttpListenerContext)state;
		int status = 200;
		string body;
		try {
			Dictionary<string, string> form = readForm(ctx.Request);
			string ip = ctx.Request.RemoteEndPoint.Address.ToString();
			string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
			lock (sync) {
				body = handle(path, form, ip);
			}
			if (body == null) {
				status = 404;
				body = "Not found: " + path;
			}
		} catch (Exception e) {
			status = 500;
			body = e.Message;
		}
		if (latency > 0) Thread.Sleep(latency);
		try {
			byte[] data = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		} catch (Exception) {
		}
	}

	static Dictionary<string, string> readForm(HttpListenerRequest req) {
		Dictionary<string, string> form = new Dictionary<string, string>();
		string query = req.Url.Query.TrimStart('?');
		string body = string.Empty;
		if (req.HasEntityBody) {
			using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
		}
		foreach (string part in (query + "&" + body).Split('&')) {
			if (part.Length == 0) continue;
			int eq = part.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
			form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(part.Substring(eq + 1));
		}
		return form;
	}

	static string field(Dictionary<string, string> form, string name) {
		string v;
		return form.TryGetValue(name, out v) ? v : string.Empty;
	}

	static string handle(string path, Dictionary<string, string> form, string ip) {
		switch (path) {
			case "callback.php": return callback(field(form, "callback"), form, ip);
			case "getLeaders.php": return getLeaders();
			case "reportPlayer.php":
				reports.Add(form);
				return "success";
		}
		return null;
	}

	static string callback(string name, Dictionary<string, string> form, string ip) {
		string login = field(form, "formLogin");
		Account a;
		switch (name) {
			case "login": return doLogin(login, field(form, "formPassword"), field(form, "formNickname"), ip);
			case "getXPstats":
				if (!sessions.TryGetValue(field(form, "hash"), out login) || !accounts.TryGetValue(login, out a)) return "Not logged in.";
				return a.honorPoints + "~" + a.motorBucks;
			case "addLobbyPlayer":
				if (login.Length == 0) return "No login.";
				lobbyPlayers[login] = field(form, "formNickname");
				return "success";
			case "removeLobbyPlayer":
				lobbyPlayers.Remove(login);
				return "success";
			case "getLobbyNicknames": return string.Join("~", new List<string>(lobbyPlayers.Values).ToArray());
			case "getLobbyChat": return string.Join("~", chat.ToArray());
			case "sendLobbyChat":
				foreach (string line in field(form, "myMessagesTxt").Split('~')) {
					if (line.Trim().Length == 0) continue;
					chat.Add(line);
				}
				while (chat.Count > maxChatLines) chat.RemoveAt(0);
				return "success";
			case "getNews":
				if (!sessions.ContainsKey(field(form, "hash"))) return "Please log in to read the news.";
				return news;
		}
		return "Unknown callback: " + name;
	}

	/// An unknown login is registered with the given password and the starting motor bucks; a known one must give its password.
	/// Answers "success~hash~loggedWithIP~chatBanned~honorPoints~motorBucks", where loggedWithIP is the
	/// login first seen from this address when it differs from this one.
	static string doLogin(string login, string password, string nickname, string ip) {
		if (login.Length == 0 || password.Length == 0) return "Please enter a login and password.";
		Account a;
		if (!accounts.TryGetValue(login, out a)) {
			a = addAccount(login, password, nickname, 0, startingMotorBucks);
		} else if (a.password != password) {
			return "Wrong login or password.";
		}
		if (nickname.Length > 0) a.nickname = nickname;
		string hash = Guid.NewGuid().ToString("N");
		sessions[hash] = login;
		string firstLogin;
		if (!ipLogins.TryGetValue(ip, out firstLogin)) {
			ipLogins[ip] = login;
			firstLogin = login;
		}
		string withIP = firstLogin == login ? string.Empty : firstLogin;
		return "success~" + hash + "~" + withIP + "~" + (a.chatBanned ? "1" : "0") + "~" + a.honorPoints + "~" + a.motorBucks;
	}

	/// "nickname,honorPoints,country" per account, best first, joined by "~".
	static string getLeaders() {
		List<Account> list = new List<Account>(accounts.Values);
		list.Sort(delegate(Account x, Account y) { return y.honorPoints.CompareTo(x.honorPoints); });
		List<string> rows = new List<string>();
		foreach (Account a in list) rows.Add(a.nickname + "," + a.honorPoints + "," + a.country);
		return string.Join("~", rows.ToArray());
	}
}
