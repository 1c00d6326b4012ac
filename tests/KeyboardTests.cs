/*
 * Drives the keyboard-connection shell by sending the messages the phone's native side sends and
 * watching what the app reports back. Each test opens a scene with Open, feeds messages through
 * Native or presses Back, and then checks the connect button's sprite, the latest toast and the
 * reported calls. Engine.Reported fills calls for the whole test, so calls.Last() is the newest
 * native request and Assert.Single counts how often one was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;
using Xunit;
using Conn = CommonInformation.ConnectType;

public class KeyboardTests : IDisposable
{
    /// <summary>
    /// Every string Engine reports during one test, in order. xUnit builds a new instance per test,
    /// so each test starts with an empty list.
    /// </summary>
    readonly List<string> calls = new List<string>();

    public KeyboardTests() { Engine.Reported += calls.Add; }

    public void Dispose() { Engine.Reported -= calls.Add; }

    static void Open(string scene, string savedConnection = "")
    {
        // Sets up a fresh Android player, stores the saved connection preference and cuts network
        // reachability before any scene runs. LogoScene runs first so the app's startup work is
        // done before the target scene opens.
        Player.Fresh(RuntimePlatform.Android);
        GlobalDataHandle.getUserPreferenceUtil.SetPianoConnType(savedConnection);
        Engine.Reachability = NetworkReachability.NotReachable;
        Engine.LoadScene("LogoScene");
        Player.Run(0.1f);
        Engine.LoadScene(scene);
        Player.Run(0.1f);
    }

    /// <summary>A message from the phone's native side, as it sends it.</summary>
    static void Native(string method, string arg)
    {
        CommonInformation.Instance.SendMessage(method, arg);
        Player.Run(0.1f);
    }

    static void Back()
    {
        Engine.PressKey(KeyCode.Escape);
        Player.Run(0.1f);
    }

    /// <summary>
    /// Connection state is read from the sprite name on the named object's Image.
    /// </summary>
    static string Sprite(string name) { return Host.Find(name).GetComponent<Image>().sprite.name; }

    static string Toast() { return Host.Toasts().Last(); }

    [Fact]
    public void ConnectButtonScansListsAndConnectsTheChosenPiano()
    {
        Open("CourseChoiceScene");
        Assert.Equal("未连接", Sprite("ConnectBtn"));
        Player.Click("ConnectBtn");
        Assert.Equal("native createbleConnection", calls.Last());
        // The second search result replaces the first, so only its two pianos are listed and Old
        // is gone.
        Native("BleSearchResult", "{\"size\":1,\"list\":[{\"mac\":\"AA:09\",\"name\":\"Old\"}]}");
        Native("BleSearchResult", "{\"size\":2,\"list\":[{\"mac\":\"AA:01\",\"name\":\"Piano A\"},{\"mac\":\"AA:02\",\"name\":\"Piano B\"}]}");
        Assert.Equal(new[] { "Piano A", "Piano B" }, Host.Find("btPanel/Content").transform.Cast<Transform>().Select(t => t.name));
        Native("BleSearchFail", "x");
        Assert.Equal("未搜索到钢琴，请重试", Toast());

        Player.Click("Piano B");
        // The chosen piano is connected by its mac, not by its name.
        Assert.Equal("native connected AA:02", calls.Last());
        Native("BleConnectListener", "true");
        Assert.Equal("蓝牙设备连接成功", Toast());
        Assert.Equal("已连接", Sprite("ConnectBtn"));
        Assert.Null(Host.Find("btPanel"));
        // Once connected, the button only toasts and does not reopen the search panel.
        Player.Click("ConnectBtn");
        Assert.Equal("已连接蓝牙设备", Toast());
        Assert.Null(Host.Find("btPanel"));
    }

    [Fact]
    public void UsbMidiAndCloseMessagesSetTheConnectionAndToast()
    {
        Open("CourseChoiceScene");
        // Each row is a native message, the connect type expected after it, and the toast
        // expected, or null where no new toast may appear. Close messages toast their argument but
        // clear the type only when they match the current transport. UsbConnectListener false
        // never toasts. MidiConnnectListen false toasts even when MIDI is not current.
        var steps = new (string method, string arg, Conn after, string toast)[]
        {
            ("BleConnectListener", "true", Conn.BLUETOOTH, "蓝牙设备连接成功"),
            ("UsbConnectListener", "false", Conn.BLUETOOTH, null),
            ("UsbConnectClose", "u1", Conn.BLUETOOTH, "u1"),
            ("BleCloseLitener", "b1", Conn.NONE, "b1"),
            ("UsbConnectListener", "true", Conn.USB, "USB设备连接成功"),
            ("BleCloseLitener", "b2", Conn.USB, "b2"),
            ("UsbConnectClose", "u2", Conn.NONE, "u2"),
            ("BleConnectListener", "true", Conn.BLUETOOTH, "蓝牙设备连接成功"),
            ("MidiConnnectListen", "true", Conn.MIDI, "midi设备连接成功"),
            ("UsbConnectListener", "false", Conn.MIDI, null),
            ("MidiConnnectListen", "false", Conn.NONE, "断开midi连接"),
            ("UsbConnectListener", "true", Conn.USB, "USB设备连接成功"),
            ("MidiConnnectListen", "false", Conn.USB, "断开midi连接"),
            ("UsbConnectListener", "false", Conn.NONE, null),
        };
        foreach (var s in steps)
        {
            int before = Host.Toasts().Count;
            Native(s.method, s.arg);
            Assert.Equal(s.after, GlobalDataHandle.ConnectType);
            Assert.Equal(s.after == Conn.NONE ? "未连接" : "已连接", Sprite("ConnectBtn"));
            // Comparing counts proves that no toast was added, because Toast() would still return
            // an older one.
            if (s.toast == null) Assert.Equal(before, Host.Toasts().Count);
            else Assert.Equal(s.toast, Toast());
            if (s.after == Conn.MIDI) Assert.Contains("native CloseConnect", calls);
        }
        Assert.Single(calls, "native CloseConnect");

        // While connected by USB or MIDI, the button toasts the current transport instead of
        // scanning. A second MIDI connection does not report CloseConnect again.
        Native("UsbConnectListener", "true");
        Player.Click("ConnectBtn");
        Assert.Equal("已连接USB设备", Toast());
        Native("MidiConnnectListen", "true");
        Player.Click("ConnectBtn");
        Assert.Equal("已连接Midi设备", Toast());
        Assert.Single(calls, "native CloseConnect");
    }

    [Fact]
    public void KeyMessageConnectsTheKeyboardAndReachesThePracticeScreen()
    {
        // The saved usb preference makes this screen ask the native side for a USB connection, but
        // starting is still refused with a toast.
        Open("NormalPratice", "usb");
        Assert.Contains("native createusbConnection", calls);
        Player.Click("btnStart");
        Assert.Equal("请先返回主界面连接钢琴", Toast());

        string got = null;
        // The finally block removes this listener so that it cannot outlive the test, even if an
        // assertion throws.
        CommonInformation.GetKeyboardMessageDelegate listener = keys => got = keys;
        CommonInformation.Instance.GetKeyboardMessageEvent += listener;
        try
        {
            Native("GetKeyboardMessage", "60,64");
            Assert.Equal("60,64", got);
            // The first key message sets the type to BLUETOOTH, which is enough for btnStart to
            // begin practice. A later key message leaves an existing USB connection in place.
            Assert.Equal(Conn.BLUETOOTH, GlobalDataHandle.ConnectType);
            Player.Click("btnStart");
            Assert.Equal("暂停-关闭", Sprite("btnStart"));

            Native("UsbConnectListener", "true");
            Native("GetKeyboardMessage", "62");
            Assert.Equal("62", got);
            Assert.Equal(Conn.USB, GlobalDataHandle.ConnectType);
        }
        finally { CommonInformation.Instance.GetKeyboardMessageEvent -= listener; }
    }

    [Fact]
    public void BackClosesCourseInfoAndADoublePressQuits()
    {
        Open("CourseChoiceScene");
        Back();
        Engine.LoadScene("CourseInfoScene");
        Player.Run(0.1f);
        Back();
        Assert.Equal("CourseChoiceScene", Engine.SceneName);
        // These presses are about 2.2 s apart, since Back itself runs 0.1 s, so they do not quit.
        // The next press comes 0.1 s later and quits, which puts the double-press window between
        // 0.1 s and 2.2 s.
        Back();
        Player.Run(2.1f);
        Back();
        Assert.DoesNotContain("quit", calls);
        Back();
        Assert.Single(calls, "quit");

        Engine.LoadScene("LoginScene");
        Player.Run(0.1f);
        Back();
        Back();
        Assert.Equal(2, calls.Count(c => c == "quit"));
    }
}
