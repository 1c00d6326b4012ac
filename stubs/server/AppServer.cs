// Stand-in for the app's server (a replacement written from the app's scripts, not the real server).
// Answers every call the app's *Request scripts make, working on in-memory state, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;
using System.Threading;
using System.Threading.Tasks;

namespace StubServer
{
	public class AppServer
	{
		private const string Expired = "登录已过期，请重新登录";
		private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };

		private readonly object gate = new object();
		private readonly TcpListener listener;
		private readonly Seed seed;
		private readonly string filesDir;
		private readonly TextWriter log;
		private readonly Dictionary<string, string> codes = new Dictionary<string, string>();   // phone -> latest text code
		private readonly Dictionary<string, User> users = new Dictionary<string, User>();       // phone -> user
		private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();  // token -> phone
		private volatile bool stopped;

		private sealed class User
		{
			public string Phone;
			public string Sign;
			public int Points;
			public readonly HashSet<DateTime> SignDays = new HashSet<DateTime>();
			public readonly List<Upload> Uploads = new List<Upload>();
		}

		private sealed record Upload(int HomeworkId, int Score);

		/// <summary>The port actually bound (useful when started with port 0).</summary>
		public int Port { get; private set; }

		private AppServer(int port, Seed seed, string filesDir, TextWriter log)
		{
			this.seed = seed;
			this.filesDir = filesDir == null ? null : Path.GetFullPath(filesDir);
			this.log = TextWriter.Synchronized(log);
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		/// <summary>
		/// Listens on 127.0.0.1 (port 0 picks a free one). seedPath defaults to the project's
		/// seed.json; filesDir is an extra folder served under /files/; log defaults to Console.Out
		/// and gets one line "verify PHONE code CODE" per text code.
		/// </summary>
		public static AppServer Start(int port = 0, string seedPath = null, string filesDir = null, TextWriter log = null)
		{
			AppServer server = new AppServer(port, Seed.Load(seedPath ?? Seed.DefaultPath()), filesDir, log ?? Console.Out);
			server.listener.Start();
			server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
			new Thread(server.AcceptLoop) { IsBackground = true, Name = "AppServer" }.Start();
			return server;
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
		}

		private void AcceptLoop()
		{
			while (!stopped)
			{
				try
				{
					TcpClient client = listener.AcceptTcpClient();
					Task.Run(() => Serve(client));
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				client.ReceiveTimeout = client.SendTimeout = 15000;
				NetworkStream net = client.GetStream();
				try
				{
					HttpResponse response;
					try
					{
						HttpRequest request = HttpRequest.Read(new BufferedStream(net));
						if (request == null)
						{
							return;
						}
						response = Handle(request);
					}
					catch (InvalidDataException e)
					{
						response = Json(400, new JsonObject { ["result"] = 400, ["message"] = e.Message });
					}
					catch (Exception e) when (!(e is IOException || e is SocketException))
					{
						log.WriteLine("error: " + e.Message);
						response = Json(500, new JsonObject { ["result"] = 500, ["state"] = "0", ["message"] = "服务器错误" });
					}
					response.WriteTo(net);
					client.Client.Shutdown(SocketShutdown.Send);
				}
				catch (Exception e) when (e is IOException || e is SocketException)
				{
				}
			}
		}

		private HttpResponse Handle(HttpRequest r)
		{
			if (r.Path.StartsWith("/files/", StringComparison.Ordinal))
			{
				return ServeFile(r.Path.Substring(7));
			}
			lock (gate)
			{
				User user = UserOf(r.Field("token"));
				bool app = r.Path.StartsWith("/app/", StringComparison.Ordinal);
				if (user == null && (app || r.Path == "/book" || r.Path == "/song"))
				{
					return Json(200, app ? Reply("state", "0", Expired) : Reply("result", 401, Expired));
				}
				switch (r.Path)
				{
					case "/verify": return Json(200, Verify(r.Field("phone")));
					case "/login": return Json(200, Login(r.Field("phone"), r.Field("code")));
					case "/register": return Json(200, Register());
					case "/auto-login": return Json(200, AutoLogin(r.Field("phone"), user));
					case "/online": return Json(200, Online(r.Field("phone"), r.Field("sign")));
					case "/upgrade": return Json(200, Upgrade(r.Field("devtype"), ToInt(r.Field("version"))));
					case "/book": return Json(200, Book());
					case "/song": return Json(200, Song(ToInt(r.Field("id")), ToInt(r.Field("version"))));
					case "/app/child/info": return Json(200, ChildInfo(user));
					case "/app/homework/daily": return Json(200, HomeworkDaily(user));
					case "/app/homework/upload": return Json(200, HomeworkUpload(user, r));
					case "/app/bonus_point/daily/gain": return Json(200, DailyGain(user));
					case "/app/bonus_point/daily/history": return Json(200, DailyHistory(user, ToInt(r.Field("year")), ToInt(r.Field("month"))));
					case "/app/bonus_point/practice/gain": return Json(200, Gain(user, seed.PracticePoints));
					default: return Json(404, new JsonObject { ["result"] = 404, ["state"] = "0", ["message"] = "not found" });
				}
			}
		}

		private static HttpResponse Json(int status, JsonObject body)
		{
			return new HttpResponse(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToJsonString(JsonOut)));
		}

		/// <summary>{key: value} plus "message" when given; key is "result" or (for /app/*) "state".</summary>
		private static JsonObject Reply(string key, JsonNode value, string message = null)
		{
			JsonObject reply = new JsonObject { [key] = value };
			if (message != null)
			{
				reply["message"] = message;
			}
			return reply;
		}

		private static int ToInt(string text)
		{
			return int.TryParse(text, out int value) ? value : 0;
		}

		private User UserOf(string token)
		{
			return tokens.TryGetValue(token, out string phone) ? users[phone] : null;
		}

		// ---- account calls: replies carry "result" ----

		private JsonObject Verify(string phone)
		{
			if (phone.Length == 0)
			{
				return Reply("result", 400, "请输入正确的手机号码");
			}
			string code = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
			codes[phone] = code;
			log.WriteLine("verify " + phone + " code " + code);
			return Reply("result", 200);
		}

		private bool CodeMatches(string phone, string code)
		{
			return code.Length > 0 && codes.TryGetValue(phone, out string latest) && latest == code;
		}

		/// <summary>Issues a new token, and a new sign that becomes the phone's latest one.</summary>
		private JsonObject NewSession(User user)
		{
			string token = RandomNumberGenerator.GetHexString(32, true);
			tokens[token] = user.Phone;
			user.Sign = RandomNumberGenerator.GetHexString(16, true);
			return new JsonObject { ["result"] = 200, ["token"] = token, ["sign"] = user.Sign };
		}

		private JsonObject Login(string phone, string code)
		{
			if (!users.TryGetValue(phone, out User user))
			{
				return Reply("result", 400, "用户不存在，请先注册");
			}
			return CodeMatches(phone, code) ? NewSession(user) : Reply("result", 400, "验证码错误");
		}

		/// <summary>The authorisation code is the product's licence check, which this replacement cannot
		/// serve: it refuses every code. Accounts come only from a test's own call to AddUser.</summary>
		private static JsonObject Register()
		{
			return Reply("result", 400, "授权码错误");
		}

		/// <summary>An account as if registered elsewhere, for tests only.</summary>
		public void AddUser(string phone)
		{
			lock (gate)
			{
				users[phone] = new User { Phone = phone };
			}
		}

		private JsonObject AutoLogin(string phone, User user)
		{
			if (user == null || user.Phone != phone)
			{
				return Reply("result", 401, Expired);
			}
			user.Sign = RandomNumberGenerator.GetHexString(16, true);
			return new JsonObject { ["result"] = 200, ["newSign"] = user.Sign };
		}

		private JsonObject Online(string phone, string sign)
		{
			bool latest = users.TryGetValue(phone, out User user) && sign.Length > 0 && user.Sign == sign;
			return latest ? Reply("result", 200) : Reply("result", 409, "账号已在其他设备登录，请重新登录");
		}

		// ---- version and course calls ----

		private JsonObject Upgrade(string devtype, int version)
		{
			if ((!seed.Versions.TryGetValue(devtype, out Seed.AppVersion latest) && !seed.Versions.TryGetValue("other", out latest))
				|| latest.Version <= version)
			{
				return Reply("result", 200);
			}
			return new JsonObject
			{
				["result"] = 200,
				["version"] = latest.Version,
				["force"] = latest.Force,
				["showVersion"] = latest.ShowVersion,
				["url"] = latest.Url,
			};
		}

		private JsonObject Book()
		{
			JsonArray books = new JsonArray();
			foreach (Seed.Book book in seed.Books)
			{
				JsonArray courses = new JsonArray();
				foreach (Seed.Course course in book.Courses)
				{
					courses.Add(new JsonObject { ["name"] = course.Name, ["musics"] = new JsonArray(new JsonObject { ["id"] = course.Id }) });
				}
				books.Add(new JsonObject { ["name"] = book.Name, ["courses"] = courses });
			}
			return new JsonObject { ["result"] = 200, ["books"] = books };
		}

		private JsonObject Song(int id, int version)
		{
			Seed.Course course = seed.Books.SelectMany(b => b.Courses).FirstOrDefault(c => c.Id == id);
			if (course == null)
			{
				return Reply("result", 404, "课程不存在");
			}
			JsonObject reply = new JsonObject { ["result"] = 200, ["enable"] = version == course.Version ? 0 : 1 };
			if (version != course.Version)
			{
				reply["zipUrl"] = seed.Host + "/files/" + Uri.EscapeDataString(course.FileName);
			}
			return reply;
		}

		/// <summary>A file of the --files folder, else the package of the course with that download name.</summary>
		private HttpResponse ServeFile(string name)
		{
			string path = null;
			if (name.Length > 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name != "..")
			{
				path = filesDir != null && File.Exists(Path.Combine(filesDir, name))
					? Path.Combine(filesDir, name)
					: seed.Books.SelectMany(b => b.Courses).FirstOrDefault(c => c.FileName == name)?.PackagePath;
			}
			if (path == null || !File.Exists(path))
			{
				return Json(404, new JsonObject { ["result"] = 404, ["message"] = "file not found" });
			}
			return new HttpResponse(200, "application/octet-stream", File.ReadAllBytes(path));
		}

		// ---- /app/* calls (user already checked): "state" is "1" ok, "2" already signed in today ----

		private static JsonObject ChildInfo(User user)
		{
			string name = "学员" + user.Phone.Substring(Math.Max(0, user.Phone.Length - 4));
			JsonObject data = new JsonObject { ["phone"] = user.Phone, ["name"] = name, ["points"] = user.Points };
			return new JsonObject { ["state"] = "1", ["data"] = data };
		}

		private JsonObject HomeworkDaily(User user)
		{
			string today = DateTime.Today.ToString("yyyy-MM-dd") + " ";
			JsonArray list = new JsonArray();
			foreach (Seed.HomeworkItem item in seed.Homework)
			{
				List<Upload> mine = user.Uploads.Where(u => u.HomeworkId == item.Id).ToList();
				list.Add(new JsonObject
				{
					["id"] = item.Id,
					["name"] = item.Name,
					["book"] = item.Book,
					["course"] = item.Course,
					["index"] = item.Index,
					["beginTime"] = today + item.BeginTime,
					["endTime"] = today + item.EndTime,
					["progress"] = mine.Select(u => u.Score).DefaultIfEmpty(0).Max(),
					["times"] = mine.Count,
				});
			}
			return new JsonObject { ["state"] = "1", ["data"] = list };
		}

		private JsonObject HomeworkUpload(User user, HttpRequest r)
		{
			int id = ToInt(r.Field("id"));
			if (!seed.Homework.Exists(h => h.Id == id))
			{
				return Reply("state", "0", "作业不存在");
			}
			user.Uploads.Add(new Upload(id, ToInt(r.Field("score"))));
			List<Upload> mine = user.Uploads.Where(u => u.HomeworkId == id).ToList();
			return new JsonObject { ["state"] = "1", ["progress"] = mine.Max(u => u.Score), ["time"] = mine.Count };
		}

		private JsonObject DailyGain(User user)
		{
			return user.SignDays.Add(DateTime.Today) ? Gain(user, seed.SignPoints) : Reply("state", "2", "今天已经签到过了");
		}

		private static JsonObject Gain(User user, int points)
		{
			user.Points += points;
			return new JsonObject { ["state"] = "1", ["data"] = new JsonObject { ["gain"] = points, ["points"] = user.Points } };
		}

		private static JsonObject DailyHistory(User user, int year, int month)
		{
			IEnumerable<int> days = user.SignDays.Where(d => d.Year == year && d.Month == month).Select(d => d.Day).OrderBy(d => d);
			return new JsonObject { ["state"] = "1", ["data"] = new JsonArray(days.Select(d => (JsonNode)d).ToArray()) };
		}
	}
}
