using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StubServer;
using UnityEngine;
using UnityEngine.Driver;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player on the stepped clock, with its own data folder, for each test.</summary>
static class Player
{
    /// <summary>The app's requests keep their own host name and reach the server replacement through this proxy.</summary>
    static readonly WebProxy proxy = new WebProxy("http://127.0.0.1:9");

    static Player()
    {
        HttpClient.DefaultProxy = proxy;
    }

    public static string Fresh(RuntimePlatform platform = RuntimePlatform.OSXEditor)
    {
        Engine.Reset();
        Engine.RealClock = false;
        Engine.Platform = platform;
        Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Engine.DataFolder = Path.Combine(Path.GetTempPath(), "piano-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(Engine.DataFolder);
        GlobalDataHandle.Online = false;
        GlobalDataHandle.Outline = false;
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
        GlobalDataHandle.LoginOutReSetData();
        Scenes.Register();
        return Engine.DataFolder;
    }

    /// <summary>Runs frames of dt seconds for the given time.</summary>
    public static void Run(float seconds, float dt = 0.05f)
    {
        for (float t = 0; t < seconds; t += dt) Engine.Frame(dt);
    }

    /// <summary>Runs frames until the condition holds, for at most the given time.</summary>
    public static bool RunUntil(Func<bool> done, float seconds = 10f, float dt = 0.05f)
    {
        for (float t = 0; t < seconds; t += dt)
        {
            if (done()) return true;
            Engine.Frame(dt);
        }
        return done();
    }

    public static void Click(string nameOrPath)
    {
        Assert.True(Engine.Click(Host.Find(nameOrPath)), "could not click " + nameOrPath);
    }

    public static void Type(string nameOrPath, string text)
    {
        Host.Find(nameOrPath).GetComponent<UnityEngine.UI.InputField>().text = text;
    }
}

/// <summary>The server replacement started in-process on a free port, with the app's proxy pointed at it.</summary>
sealed class TestServer : IDisposable
{
    readonly StringWriter log = new StringWriter();
    public readonly AppServer Server;

    public TestServer(string seedPath = null, string filesDir = null)
    {
        Server = AppServer.Start(0, seedPath, filesDir, TextWriter.Synchronized(log));
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Player).TypeHandle);
        ProxyAddress(Server.Port);
    }

    static void ProxyAddress(int port)
    {
        ((WebProxy)HttpClient.DefaultProxy).Address = new Uri("http://127.0.0.1:" + port);
    }

    /// <summary>A listener that takes connections and never answers, with the app's proxy pointed at it.</summary>
    public static TcpListener Silent()
    {
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        ProxyAddress(((IPEndPoint)silent.LocalEndpoint).Port);
        return silent;
    }

    /// <summary>A listener that answers every request with the given status and body, with the app's proxy pointed at it.</summary>
    public static TcpListener Answering(string status, string body)
    {
        TcpListener listener = Silent();
        Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        string head = "";
                        int b;
                        while (!head.EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) head += (char)b;
                        Match length = Regex.Match(head, @"Content-Length: *(\d+)", RegexOptions.IgnoreCase);
                        if (length.Success) stream.ReadExactly(new byte[int.Parse(length.Groups[1].Value)]);
                        byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
        });
        return listener;
    }

    /// <summary>The latest text code the server "sent" to the phone.</summary>
    public string CodeFor(string phone)
    {
        MatchCollection m = Regex.Matches(log.ToString(), Regex.Escape(phone) + @" code (\d+)");
        return m.Count == 0 ? null : m[m.Count - 1].Groups[1].Value;
    }

    public void Dispose() { Server.Stop(); }
}
