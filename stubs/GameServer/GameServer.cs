// Stand-in for the game's web server, which is not here: a console program with an HttpListener on 127.0.0.1
// at the port it is given, under /game/, its entries kept in memory (tracker.php, getHighScores.php, submitScore.php).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

/// <summary>
/// Each request's body is read as a form under one lock; submitScore.php stores an entry,
/// getHighScores.php answers the best twenty as bar-joined score and name pairs, and other paths
/// get 404.
/// </summary>
public static class GameServer {

	public record Entry(int score, string name, string uniqueID, string c1);

	public static List<string> sm_online = new List<string>();
	public static List<Entry> sm_entries = new List<Entry>();

	public static void Main(string[] args){
		Start(int.Parse(args[0]));
		Console.WriteLine("GameServer: listening on http://127.0.0.1:" + args[0] + "/game/");
		Thread.Sleep(Timeout.Infinite);
	}

	public static void Start(int port){
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/game/");
		listener.Start();
		new Thread(() => { while(true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
	}

	static void Answer(HttpListenerContext context){
		var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		string answer = "OK";
		lock(sm_entries){
			switch(context.Request.Url.AbsolutePath){
			case "/game/tracker.php":
				sm_online.Add(form["iD"]);
				break;
			case "/game/getHighScores.php":
				answer = string.Join("|", sm_entries.OrderByDescending(entry => entry.score).Take(20).Select(entry => entry.score + "|" + entry.name));
				break;
			case "/game/submitScore.php":
				sm_entries.Add(new Entry(int.Parse(form["score"]), form["name"], form["uniqueID"], form["c1"]));
				break;
			default:
				context.Response.StatusCode = 404;
				answer = "";
				break;
			}
		}
		using(StreamWriter writer = new StreamWriter(context.Response.OutputStream)){
			writer.Write(answer);
		}
	}
}
