/*
 * Drives the login scene and the app's request singletons end to end against a local TestServer.
 * It checks version prompts, code sending, login, the refused registration, auto-login, sign-out
 * from another device, logout and the reply of each request. Tests start from Player.Fresh and
 * either open LoginScene themselves or use SignedIn, which logs Phone in and waits for
 * CourseChoiceScene. The server hands back the code it issued through CodeFor, so a test types
 * exactly that code. Call turns a callback request into a plain return value by running frames
 * until the callback fires, and each test scopes its server in a using block.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using LitJson;
using StubServer;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Eleven digits, which the code-button test shows is the length the login panel accepts. Every
    /// test uses this one account.
    /// </summary>
    const string Phone = "13800000001";

    /// <summary>
    /// Exact match against the entries of Host.Toasts(). The in-flight test shows entries leave
    /// that list after some seconds, so this reports what is listed now, not everything ever shown.
    /// </summary>
    static bool Toast(string text) { return Host.Toasts().Contains(text); }

    static void OpenLogin()
    {
        Engine.LoadScene("LoginScene");
        // The short run lets the scene start up; the version test depends on it, because it finds
        // the update panel right after this returns.
        Player.Run(0.2f);
    }

    /// <summary>Registers Phone through the register panel of LoginScene.</summary>
    static void Register(TestServer server, string authCode)
    {
        OpenLogin();
        Player.Click("RegisterOpenBtn");
        Player.Type("PhoneInput", Phone);
        Player.Click("Reg_CodeBtn");
        // The code is only read once the server has recorded one for Phone; reading it earlier
        // would type null into CodeInput.
        Assert.True(Player.RunUntil(() => server.CodeFor(Phone) != null));
        Player.Type("AuthCodeInput", authCode);
        Player.Type("CodeInput", server.CodeFor(Phone));
        Player.Click("RegisterBtn");
    }

    /// <summary>Logs Phone in through the login panel of LoginScene; its account is added behind the
    /// licence check, which refuses every registration.</summary>
    static void LogIn(TestServer server)
    {
        server.Server.AddUser(Phone);
        OpenLogin();
        Player.Type("NameInput", Phone);
        Player.Click("CodeBtn");
        // Waiting for the issued code and reading it back means the login always sends the code
        // the server expects.
        Assert.True(Player.RunUntil(() => server.CodeFor(Phone) != null));
        Player.Type("PasswordInput", server.CodeFor(Phone));
        Player.Click("LoginBtn");
    }

    /// <summary>
    /// Returns the live server so the caller's using block owns it, and any later Post or CodeFor
    /// talks to the same instance the app is signed in to.
    /// </summary>
    static TestServer SignedIn()
    {
        Player.Fresh();
        TestServer server = new TestServer();
        LogIn(server);
        Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
        return server;
    }

    /// <summary>Another device's call, straight to the server.</summary>
    static string Post(TestServer server, string path, string form)
    {
        using (HttpClient client = new HttpClient())
        {
            StringContent body = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
            // The .Result calls block the test thread, so no frames run while the other device's
            // request is served; the app only reacts in later Player runs.
            return client.PostAsync("http://127.0.0.1:" + server.Server.Port + path, body).Result.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>Starts a request with a callback and runs frames until it calls back.</summary>
    static JsonData Call(Action<Action<JsonData>> start)
    {
        JsonData reply = null;
        // back separates a callback that delivered null from one that has not come yet. This is
        // what lets the error-page test assert null replies and still fail on a missing callback.
        bool back = false;
        start(d => { reply = d; back = true; });
        Assert.True(Player.RunUntil(() => back));
        return reply;
    }

    static string SeedWithNewerVersion(bool force)
    {
        // bool concatenation gives True or False as a prefix, so the forced and unforced seeds are
        // two separate files in the data folder.
        string path = Path.Combine(Engine.DataFolder, force + "seed.json");
        string seed = File.ReadAllText(Seed.DefaultPath());
        // Replace matches only this exact text of the default seed. If the seed were written
        // differently, nothing would change and the server would still report version 0.
        File.WriteAllText(path, seed.Replace("\"other\": { \"version\": 0, \"force\": false, \"showVersion\": \"1.0.0\"",
            "\"other\": { \"version\": 9, \"force\": " + (force ? "true" : "false") + ", \"showVersion\": \"9.0\""));
        return path;
    }

    [Fact]
    public void ANewerVersionOpensTheUpdatePanelAndOnlyAForcedOneCannotBeClosed()
    {
        Player.Fresh();
        // Forced update: the panel offers only the update button, so the player cannot get past
        // it.
        using (new TestServer(SeedWithNewerVersion(true)))
        {
            OpenLogin();
            Assert.NotNull(Host.Find("CheckVesionPanl/UpdateBtn"));
            Assert.Null(Host.Find("CheckVesionPanl/CloseBtn"));
        }
        string opened = null;
        // Only reports that start with the open-url prefix are kept, so the assertion sees the
        // link the update button asked to open.
        Action<string> report = what => { if (what.StartsWith("open url ")) opened = what; };
        Engine.Reported += report;
        try
        {
            using (TestServer server = new TestServer(SeedWithNewerVersion(false)))
            {
                // Logging in first saves the user, which is why closing the panel later leads
                // straight on to CourseChoiceScene.
                LogIn(server);
                Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
                OpenLogin();
                // ShowVesionText carries the seed's new showVersion 9.0, while DescribeText holds
                // 1.0.0, the text this test replaced.
                Assert.Equal("9.0", Host.Find("ShowVesionText").GetComponent<Text>().text);
                Assert.Equal("1.0.0", Host.Find("DescribeText").GetComponent<Text>().text);
                Player.Click("CheckVesionPanl/UpdateBtn");
                Assert.Equal("open url http://app-service.example:80/files/app", opened);
                // A second after the update click the scene has not changed, so an unforced update
                // leaves the panel for the player to close.
                Player.Run(1f);
                Assert.Equal("LoginScene", Engine.SceneName);
                Player.Click("CheckVesionPanl/CloseBtn");
                Assert.Null(Host.Find("CheckVesionPanl"));
                Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
            }
        }
        finally { Engine.Reported -= report; }
    }

    [Fact]
    public void TheCodeButtonWantsElevenCharactersThenSendsACodeAndCountsDownAMinute()
    {
        Player.Fresh();
        using (TestServer server = new TestServer())
        {
            OpenLogin();
            Player.Type("NameInput", "1380000000");
            Player.Click("CodeBtn");
            // The ten-digit number is refused on the click itself, with no frames run and no
            // request sent.
            Assert.True(Toast("请输入正确的手机号码"));
            Player.Type("NameInput", Phone);
            Player.Click("CodeBtn");
            Assert.True(Player.RunUntil(() => Toast("验证码发送成功")));
            Assert.NotNull(server.CodeFor(Phone));
            // The countdown shows 59s at once after the send succeeds.
            Assert.Equal("59s", Host.Find("CodeBtn/CodeTimeText").GetComponent<Text>().text);
            Player.Run(58.5f);
            // 58.5 seconds later the button is still locked; after 1.5 more, 60 in all, it is
            // usable again and its normal label child is back.
            Assert.False(Host.Find("CodeBtn").GetComponent<Button>().interactable);
            Player.Run(1.5f);
            Assert.True(Host.Find("CodeBtn").GetComponent<Button>().interactable);
            Assert.NotNull(Host.Find("CodeBtn/Text"));
        }
    }

    [Fact]
    public void LoginWantsACodeShowsTheServersRefusalAndWithTheRightCodeSavesTheUser()
    {
        Player.Fresh();
        using (TestServer server = new TestServer())
        {
            server.Server.AddUser(Phone);
            OpenLogin();
            Player.Type("NameInput", Phone);
            Player.Click("LoginBtn");
            Assert.True(Toast("请输入验证码"));
            Player.Click("CodeBtn");
            // With a code requested but 0 typed, the server refuses the login and its refusal text
            // reaches the toast.
            Player.Type("PasswordInput", "0");
            Player.Click("LoginBtn");
            Assert.True(Player.RunUntil(() => Toast("验证码错误")));
            Player.Click("CodeBtn");   // freed by the failed login; the new countdown steps once a second
            Player.Run(1.5f);
            Assert.Equal("58s", Host.Find("CodeBtn/CodeTimeText").GetComponent<Text>().text);
            Player.Type("PasswordInput", server.CodeFor(Phone));
            Player.Click("LoginBtn");
            Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
            LoginInfo saved = GlobalDataHandle.getUserPreferenceUtil.GetUserInfo();
            Assert.Equal(Phone, saved.username);
            // The saved password field holds the session token, not the code that was typed. That
            // is what lets a later start log in without a code.
            Assert.Equal(GlobalDataHandle.Token, saved.password);
        }
    }

    [Fact]
    public void SwitchingPanelsCarriesPhoneAndCodeBothWays()
    {
        Player.Fresh();
        using (new TestServer())
        {
            OpenLogin();
            Player.Type("NameInput", Phone);
            Player.Type("PasswordInput", "1234");
            Player.Click("RegisterOpenBtn");
            // The panels swap rather than stack: the login panel is gone while the register panel
            // shows, and RegissterPanl is gone after BackBtn.
            Assert.Null(Host.Find("LoginPanl"));
            Assert.Equal(Phone, Host.Find("PhoneInput").GetComponent<InputField>().text);
            Assert.Equal("1234", Host.Find("CodeInput").GetComponent<InputField>().text);
            Player.Type("PhoneInput", "13800000002");
            Player.Type("CodeInput", "5678");
            Player.Click("BackBtn");
            Assert.Null(Host.Find("RegissterPanl"));
            Assert.Equal("13800000002", Host.Find("NameInput").GetComponent<InputField>().text);
            Assert.Equal("5678", Host.Find("PasswordInput").GetComponent<InputField>().text);
        }
    }

    [Fact]
    public void TheLicenceCheckRefusesEveryAuthorisationCodeAndRegisteringStaysOnLogin()
    {
        Player.Fresh();
        using (TestServer server = new TestServer())
        {
            // ANY stands for any authorisation code; the licence check refuses all of them.
            Register(server, "ANY");
            Assert.True(Player.RunUntil(() => Toast("授权码错误")));
            // A further second of frames shows the refusal never leads on to another scene.
            Player.Run(1f);
            Assert.Equal("LoginScene", Engine.SceneName);
        }
    }

    [Fact]
    public void TheNextStartLogsInWithTheSavedPhoneAndToken()
    {
        using (SignedIn())
        {
            string sign = GlobalDataHandle.Sign;
            // After Reset, Online is cleared so that reaching CourseChoiceScene again has to come
            // from a new login with the saved phone and token. The changed Sign shows the server
            // opened a new session.
            Engine.Reset();
            GlobalDataHandle.Online = false;
            OpenLogin();
            Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
            Assert.NotEqual(sign, GlobalDataHandle.Sign);
        }
    }

    [Fact]
    public void ALoginOnAnotherDeviceSignsThisOneOut()
    {
        using (TestServer server = SignedIn())
        {
            // Six quiet seconds first show that staying signed in on its own never sends the
            // player back.
            Player.Run(6f);
            Assert.Equal("CourseChoiceScene", Engine.SceneName);
            Post(server, "/verify", "phone=" + Phone);
            // The other device asks for its own code and logs in with it; CodeFor now returns that
            // newer code.
            Post(server, "/login", "phone=" + Phone + "&code=" + server.CodeFor(Phone));
            // The app notices within 12 seconds of frames, returns to LoginScene with its toast
            // and clears the saved username.
            Assert.True(Player.RunUntil(() => Engine.SceneName == "LoginScene" && Toast("账号在其他设备登录"), 12f));
            Assert.Equal("", GlobalDataHandle.getUserPreferenceUtil.GetUserInfo().username);
        }
    }

    [Fact]
    public void LogOutClearsTheSavedUserSoTheNextStartStaysOnLogin()
    {
        using (SignedIn())
        {
            Player.Click("LoginOut");
            Player.Click("LoginOutBtn");
            Assert.True(Player.RunUntil(() => Engine.SceneName == "LoginScene"));
            Assert.Equal("", GlobalDataHandle.getUserPreferenceUtil.GetUserInfo().username);
            OpenLogin();
            // Two seconds on LoginScene without moving on show that auto-login has nothing to use
            // once the user is cleared.
            Player.Run(2f);
            Assert.Equal("LoginScene", Engine.SceneName);
        }
    }

    [Fact]
    public void UserInfoIsTheSignedInUsers()
    {
        using (SignedIn())
        {
            JsonData reply = Call(cb => UnitySingleton<UserInfoRequest>.Instance.Request(d => cb(d)));
            // A state of 1 is what every request test treats as success.
            Assert.Equal("1", reply["state"].ToString());
            Assert.Equal(Phone, reply["data"]["phone"].ToString());
        }
    }

    [Fact]
    public void TodaysHomeworkListsTheSeedsItems()
    {
        using (SignedIn())
        {
            JsonData reply = Call(cb => UnitySingleton<HomeworkUpdateRequest>.Instance.Request(d => cb(d)));
            Assert.Equal("1", reply["state"].ToString());
            Assert.Equal(2, reply["data"].Count);
        }
    }

    [Fact]
    public void AnUploadedRecordingPutsProgressAndTimesIntoTheSelectedNotice()
    {
        using (SignedIn())
        {
            string mp3 = Path.Combine(Engine.DataFolder, "take.mp3");
            File.WriteAllBytes(mp3, new byte[] { 1, 2, 3 });
            // Cleared first, so the progress of 80 and times of 1 checked after the call can only
            // have come from this upload's reply.
            GlobalDataHandle.SelectedMusicNotice = null;
            JsonData reply = Call(cb => UnitySingleton<HomeworeUploadRequest>.Instance.Request(1, "ok", 80, mp3, d => cb(d)));
            Assert.Equal("1", reply["state"].ToString());
            Assert.Equal(80, GlobalDataHandle.SelectedMusicNotice.progress);
            Assert.Equal(1, GlobalDataHandle.SelectedMusicNotice.times);
        }
    }

    [Fact]
    public void DailySignInWorksOnceADayAndShowsInTheMonthsHistory()
    {
        using (SignedIn())
        {
            Assert.Equal("1", Call(cb => UnitySingleton<DailySignRequest>.Instance.Request(d => cb(d)))["state"].ToString());
            JsonData again = Call(cb => UnitySingleton<DailySignRequest>.Instance.Request(d => cb(d)));
            // A second sign-in on the same day is refused and carries a non-empty message.
            Assert.NotEqual("1", again["state"].ToString());
            Assert.NotEmpty(again["message"].ToString());
            DateTime today = DateTime.Today;
            JsonData history = Call(cb => UnitySingleton<DailySignHistoryRequest>.Instance.Request(today.Year, today.Month, d => cb(d)));
            // The month's history begins with today's day of the month, so the sign-in just made
            // is recorded.
            Assert.Equal(today.Day, (int)history["data"][0]);
        }
    }

    [Fact]
    public void PracticeEarnsBonusPoints()
    {
        using (SignedIn())
        {
            JsonData reply = Call(cb => UnitySingleton<MusicPracticeRequest>.Instance.Request(d => cb(d)));
            Assert.Equal("1", reply["state"].ToString());
            Assert.True((int)reply["data"]["gain"] > 0);
        }
    }

    [Fact]
    public void NoNetworkARequestInFlightAndAReplyThatNeverComesEachShowTheirToast()
    {
        Player.Fresh();
        // With no reachability, requests fail before anything is sent.
        Engine.Reachability = NetworkReachability.NotReachable;
        OpenLogin();
        Player.Type("NameInput", Phone);
        Player.Type("PasswordInput", "1234");
        Player.Click("LoginBtn");
        Player.Click("CodeBtn");
        // Exactly three toasts, all the network message, and the code button is not locked into a
        // countdown for a send that never went out.
        Assert.Equal(new[] { "请检查网络连接", "请检查网络连接", "请检查网络连接" }, Host.Toasts());
        Assert.True(Host.Find("CodeBtn").GetComponent<Button>().interactable);

        // The silent server accepts requests but never answers, so they stay in flight until the
        // app's own timeout.
        using (TestServer.Silent())
        {
            Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenLogin();
            // Another phone: these requests may outlive the test and reach the next test's server.
            Player.Type("NameInput", "13800000009");
            Player.Click("CodeBtn");
            Player.Click("RegisterOpenBtn");
            Player.Click("Reg_CodeBtn");
            // The code request from the login panel is still pending, so the register panel's code
            // button only shows the in-flight toast.
            Assert.True(Toast("正在请求数据,请勿重复点击!"));
            Player.Type("AuthCodeInput", "ANY");
            Player.Type("CodeInput", "1234");
            Player.Click("RegisterBtn");
            // The register button is disabled while its request waits.
            Assert.False(Host.Find("RegisterBtn").GetComponent<Button>().enabled);
            // Within 7 seconds of frames the unanswered request times out with the network toast;
            // 2.1 seconds later the register button works again.
            Player.Run(7f);
            Assert.True(Toast("请检查网络连接"));
            Player.Run(2.1f);
            Assert.True(Host.Find("RegisterBtn").GetComponent<Button>().enabled);
            Player.Click("Reg_CodeBtn");
            // Nothing is in flight any more, so this click does not show the in-flight toast
            // again.
            Assert.False(Toast("正在请求数据,请勿重复点击!"));
        }
    }

    /// <summary>An error page reaches every request's caller as null, and a reply without a state
    /// field still reaches the callers of the requests that look for one.</summary>
    [Fact]
    public void AnErrorPageReachesEveryCallerAsNullAndAReplyWithoutAStateStillCallsBack()
    {
        Player.Fresh();
        // SignScene needs no login, so every request goes straight to whatever
        // TestServer.Answering serves.
        Engine.LoadScene("SignScene");
        string mp3 = Path.Combine(Engine.DataFolder, "take.mp3");
        File.WriteAllBytes(mp3, new byte[] { 1 });
        Action<Action<JsonData>>[] stateCalls =
        {
            cb => UnitySingleton<UserInfoRequest>.Instance.Request(d => cb(d)),
            cb => UnitySingleton<HomeworkUpdateRequest>.Instance.Request(d => cb(d)),
            cb => UnitySingleton<HomeworeUploadRequest>.Instance.Request(1, "ok", 80, mp3, d => cb(d)),
            cb => UnitySingleton<DailySignRequest>.Instance.Request(d => cb(d)),
            cb => UnitySingleton<DailySignHistoryRequest>.Instance.Request(2026, 12, d => cb(d)),
            cb => UnitySingleton<MusicPracticeRequest>.Instance.Request(d => cb(d)),
        };
        // Only the error page is checked for these requests; the empty object is tried on the
        // state calls alone.
        Action<Action<JsonData>>[] resultCalls =
        {
            cb => UnitySingleton<CheckVesionRequest>.Instance.Request("android", "official", 1, d => cb(d)),
            cb => UnitySingleton<VerifyRequest>.Instance.Request(Phone, d => cb(d)),
            cb => UnitySingleton<LoginRequest>.Instance.Request(Phone, "1234", d => cb(d)),
            cb => UnitySingleton<AutoLoginRequest>.Instance.Request(Phone, "token", d => cb(d)),
            cb => UnitySingleton<RegisterRequest>.Instance.Request(Phone, "ANY", "1234", d => cb(d)),
            cb => UnitySingleton<OnlineCheckRequest>.Instance.Request(Phone, "sign", d => cb(d)),
            cb => UnitySingleton<LKConfigRequest>.Instance.Request(d => cb(d)),
            cb => UnitySingleton<CourseUpdateRequest>.Instance.Request(1, 0, d => cb(d)),
        };
        using (TestServer.Answering("500 Internal Server Error", "<html>error</html>"))
        {
            // Call asserts that the callback came, so each null here is a delivered null, not a
            // request that never called back.
            foreach (Action<Action<JsonData>> call in stateCalls) Assert.Null(Call(call));
            foreach (Action<Action<JsonData>> call in resultCalls) Assert.Null(Call(call));
        }
        using (TestServer.Answering("200 OK", "{}"))
        {
            // An empty object has no state field, yet each of these requests still calls back with
            // a value.
            foreach (Action<Action<JsonData>> call in stateCalls) Assert.NotNull(Call(call));
        }
    }
}
