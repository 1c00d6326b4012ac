/*
 * Drives the course list, the book switcher, course download and unpacking, and the course info
 * scene against TestServer. SignIn logs in through VerifyRequest and LoginRequest directly rather
 * than the login panel, waits for Online, then loads CourseChoiceScene. OpenCourse and Download
 * wrap the click-and-wait steps that most tests share. Downloads are checked for success, cancel,
 * refused packages and a lost network, and the info scene for its titles, movie, scene changes and
 * for keeping the list's scroll position on return.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;
using Xunit;

public class CourseTests
{
    /// <summary>
    /// The toast every failed download must show.
    /// </summary>
    const string Failed = "下载失败，请重试!";

    /// <summary>A fresh player logged in through the app's requests (its account added behind the licence check),
    /// on the course list once the book config has come; firstCourse unpacks the bundled course into the data folder first.</summary>
    static string SignIn(TestServer server, bool firstCourse = false)
    {
        string data = Player.Fresh();
        // With Config0101 unpacked beforehand, course 1 is already present, so opening it goes to
        // its info scene with no update panel.
        if (firstCourse) ZipUtility.UnzipFile(Application.streamingAssetsPath + "/Config0101.zip", data);
        server.Server.AddUser("13900000001");
        UnitySingleton<VerifyRequest>.Instance.Request("13900000001");
        Assert.True(Player.RunUntil(() => server.CodeFor("13900000001") != null));
        UnitySingleton<LoginRequest>.Instance.Request("13900000001", server.CodeFor("13900000001"));
        // Online turning true marks the login as accepted; only then is the course list loaded.
        Assert.True(Player.RunUntil(() => GlobalDataHandle.Online));
        Engine.LoadScene("CourseChoiceScene");
        Player.Run(0.2f);
        return data;
    }

    static string Text(string nameOrPath)
    {
        return Host.Find(nameOrPath).GetComponent<Text>().text;
    }

    /// <summary>Touches a course and waits for its info scene or its update panel.</summary>
    static void OpenCourse(int course)
    {
        Player.Click("Course" + course);
        // Either outcome is accepted because it depends on whether the course files are already
        // present.
        Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseInfoScene" || Host.Find("CourseUpdatePanl") != null));
        Player.Run(0.1f);
    }

    /// <summary>Downloads the course from its update panel; true when its info scene opened.</summary>
    static bool Download(int course)
    {
        OpenCourse(course);
        Player.Click("UpdateBtn");
        // The panel closes on success and on failure alike; a further 0.5 s then tells the two
        // apart by whether the info scene opened.
        Assert.True(Player.RunUntil(() => Host.Find("CourseUpdatePanl") == null));
        return Player.RunUntil(() => Engine.SceneName == "CourseInfoScene", 0.5f);
    }

    [Fact]
    public void CourseListShowsTheConfiguredCoursesAndTheBookPanelSwitchesBooks()
    {
        using (TestServer server = new TestServer())
        {
            SignIn(server);
            Assert.Equal("第一册", Text("bookIndexText"));
            Assert.Equal(new[] { "01", "02", "03" }, new[] { Text("Course1/Text"), Text("Course2/Text"), Text("Course3/Text") });
            Assert.Null(Host.Find("Course4"));

            Player.Click("BookBtn");
            Assert.Equal(new[] { "第一册", "第二册" }, new[] { Text("BookCell(Clone)/Text"), Text("BookCell(Clone)/Text#2") });
            Assert.Null(Host.Find("BookCell(Clone)#3"));
            // The first book cell's button starts out selected.
            Assert.Same(Host.Find("BookCell(Clone)/Button").GetComponent<Button>(), Selectable.current);
            Player.Click("BookPanl/CloseBtn");
            Assert.Null(Host.Find("BookPanl"));

            Player.Click("BookBtn");
            Player.Click("BookCell(Clone)/Button#2");
            Assert.True(Player.RunUntil(() => Host.Find("bookIndexText") != null && Text("bookIndexText") == "第二册"));
            // Choosing the second cell stores book 2 and rebuilds the list, which has two courses
            // for that book.
            Assert.Equal(2, GlobalDataHandle.SelectedBook);
            Assert.NotNull(Host.Find("Course2"));
            Assert.Null(Host.Find("Course3"));
        }
    }

    [Fact]
    public void MissingCourseDownloadsUnpacksAndThenOpensDirectly()
    {
        using (TestServer server = new TestServer())
        {
            string data = SignIn(server);
            OpenCourse(1);
            Assert.Equal("下载", Text("BtnTxt"));
            // With local-area reachability the panel shows its wifi notice before anything
            // downloads.
            Assert.Equal("当前处于WIFI环境下", Text("ContentText"));
            Player.Click("UpdateBtn");
            Assert.StartsWith("下载中(", Text("LoadTxt"));
            Engine.Frame(0.05f);
            // A single frame later the download has finished and unpacking has begun.
            Assert.Equal("解压中...", Text("LoadTxt"));
            Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseInfoScene"));
            Assert.True(File.Exists(data + "/Config0101/Book1Score0101.xml"));

            Player.Click("closeBtn");
            Assert.True(Player.RunUntil(() => Host.Find("Course1") != null));
            // The unpacked course's version, 1, is recorded in the config, so the next touch opens
            // the info scene directly.
            Assert.Equal(1, GlobalDataHandle.MyConfig.GetCourseCell(1, 1).version);
            OpenCourse(1);
            Assert.Equal("CourseInfoScene", Engine.SceneName);
        }
    }

    [Fact]
    public void CloseWhileDownloadingAsksAndCancelStopsTheDownload()
    {
        using (TestServer server = new TestServer())
        {
            string data = SignIn(server);
            OpenCourse(1);
            Player.Click("UpdateBtn");
            Player.Click("CourseUpdatePanl/CloseBtn");
            // Closing mid-download asks first; the question replaces the progress text until
            // Continue brings it back.
            Assert.Null(Host.Find("LoadTxt"));
            Player.Click("ContinueBtn");
            Assert.NotNull(Host.Find("LoadTxt"));
            Player.Click("CourseUpdatePanl/CloseBtn");
            Player.Click("CancelBtn");
            Assert.Null(Host.Find("CourseUpdatePanl"));
            Player.Run(1f);
            Assert.Equal("CourseChoiceScene", Engine.SceneName);
            // After Cancel nothing was unpacked and the player stays on the course list.
            Assert.False(Directory.Exists(data + "/Config0101"));
        }
    }

    /// <summary>The zip rules: a package with any entry that resolves outside the data folder is
    /// refused whole, and so is a download that is not a zip (the server's reply when it has no
    /// package); both show the failure toast.</summary>
    [Fact]
    public void PackagesLeadingOutsideAndFailedDownloadsAreRefusedWhole()
    {
        // This folder becomes the server's package folder, so the test decides which zips exist.
        string files = Directory.CreateTempSubdirectory().FullName;
        using (TestServer server = new TestServer(null, files))
        {
            string data = SignIn(server);
            // One normal entry and one that climbs out of the data folder to a sibling file.
            // Course 3 gets no package, so its download is the server's non-zip reply.
            Zip(files + "/Config0102.zip", "Config0102/course.json", "../" + Path.GetFileName(data) + ".txt");
            foreach (int course in new[] { 2, 3 })
            {
                Assert.False(Download(course));
                Assert.Contains(Failed, Host.Toasts());
                Assert.False(Directory.Exists(data + "/Config010" + course));
            }
            // The escaping entry was never written, even though the other entry in the same
            // package was harmless.
            Assert.False(File.Exists(data + ".txt"));
        }
    }

    /// <summary>Error paths of the lookup and the download: a download pressed with the network gone
    /// fails with its toast, and a lookup after an answered one, or after one that a cancelled
    /// download stopped, still times out.</summary>
    [Fact]
    public void ADownloadWithTheNetworkGoneFailsAndALaterLookupThatNeverAnswersTimesOut()
    {
        using (TestServer server = new TestServer())
        {
            SignIn(server);
            OpenCourse(1);
            Engine.Reachability = NetworkReachability.NotReachable;
            Player.Click("UpdateBtn");
            // With the network gone the click fails at once and closes the panel.
            Assert.Contains(Failed, Host.Toasts());
            Assert.Null(Host.Find("CourseUpdatePanl"));

            Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            using (TestServer.Silent())
            {
                Player.Click("Course1");
                // A lookup is started, stopped through StopDownFile, then started again; the
                // second one must still time out on its own.
                UnitySingleton<CourseUpdateRequest>.Instance.StopDownFile();
                Player.Click("Course1");
                Player.Run(7.5f);
                // Only the timeout's network toast is listed; the earlier failure toast has left
                // the list by then.
                Assert.Equal(new[] { "请检查网络连接" }, Host.Toasts());
            }
        }
    }

    static void Zip(string path, params string[] entries)
    {
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            foreach (string entry in entries)
            {
                // Every entry holds the same small JSON with version 1.
                using (StreamWriter w = new StreamWriter(zip.CreateEntry(entry).Open())) w.Write("{\"version\":1}");
            }
        }
    }

    [Fact]
    public void CourseInfoShowsItsPiecesAndTheListKeepsItsPlace()
    {
        using (TestServer server = new TestServer())
        {
            SignIn(server, true);
            // A scroll offset is set before leaving so the return trips can be checked against it.
            Host.Find("CourseController").transform.localPosition = new Vector3(0, -300, 0);
            OpenCourse(1);
            Assert.Equal("CourseInfoScene", Engine.SceneName);
            Assert.Equal("第一课 中央C与五指位置", Text("TitleText"));
            Assert.Equal("第一册", Text("BookText"));
            Assert.Equal("小小音阶", Text("ScorePanl1/txtScoreTitle"));
            Assert.Null(Host.Find("txtScoreTitle#2"));

            Player.Click("closeBtn");
            Assert.True(Player.RunUntil(() => Host.Find("Course1") != null));
            // Coming back from the info scene restores the list at y -300.
            Assert.Equal(-300f, Host.Find("CourseController").transform.localPosition.y);

            Host.Find("CourseController").transform.localPosition = new Vector3(0, -500, 0);
            Player.Click("SignBtn");
            Assert.True(Player.RunUntil(() => Engine.SceneName == "SignScene"));
            Engine.LoadScene("CourseChoiceScene");
            // A trip to SignScene and back keeps the newer offset of -500.
            Assert.Equal(-500f, Host.Find("CourseController").transform.localPosition.y);

            Player.Click("RankBtn");
            // The rank screen is reached through LoadingScene, not directly.
            Assert.True(Player.RunUntil(() => Engine.SceneName == "LoadingScene"));
            Assert.True(Player.RunUntil(() => Engine.SceneName == "RankScene"));
        }
    }

    [Fact]
    public void CourseInfoPlaysTheStoryMovieAndOpensPracticeThroughLoading()
    {
        using (TestServer server = new TestServer())
        {
            string data = SignIn(server, true);
            OpenCourse(1);
            List<string> seen = new List<string>();
            Engine.Reported += seen.Add;
            Player.Click("MovieBtn");
            File.WriteAllBytes(data + "/Config0101/story1-1.mp4", new byte[0]);
            // The first click, with no local file, reports the bare movie name; once the file
            // exists in the data folder, the second click reports a file URL to it.
            Player.Click("MovieBtn");
            Engine.Reported -= seen.Add;
            Assert.Equal(new[] { "movie story1-1.mp4", "movie file://" + data + "/Config0101/story1-1.mp4" }, seen.FindAll(s => s.StartsWith("movie")));

            Player.Click("PracticeBtn");
            Assert.True(Player.RunUntil(() => Engine.SceneName == "LoadingScene"));
            Assert.True(Player.RunUntil(() => Engine.SceneName == "NormalPratice"));
        }
    }
}
