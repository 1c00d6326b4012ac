/*
 * Acts as the single bridge between Unity code and the native Bluetooth, USB and MIDI keyboard
 * drivers. Its public methods start scans, connections and disconnects, calling into the Android
 * activity through JNI or into iOS through native `__Internal` functions. The native side reports
 * back through the string-argument listener methods, which treat only the exact text "true" as
 * success. Those listeners update the shared `GlobalDataHandle.ConnectType` and then raise C#
 * events for UI code. Connection state therefore lives in `GlobalDataHandle`, not here, and every
 * transport change ends by firing `ConnectStateChange`.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class CommonInformation : MonoBehaviour
{
    /// <summary>
    /// Set once by the static constructor; callers reach the component only through this field.
    /// </summary>
    public static CommonInformation Instance;

    /// <summary>
    /// Holds the device identifier passed to the most recent `ConnectBlue` call.
    /// </summary>
    private string blueTag;

    /// <summary>
    /// These native functions are linked into the iOS app itself, and each is called only inside a
    /// `RuntimePlatform.IPhonePlayer` branch.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void InitBleDriver();

    [DllImport("__Internal")]
    private static extern int GetPeripheralState();

    [DllImport("__Internal")]
    private static extern void ConnectBTDevice(string name);

    [DllImport("__Internal")]
    private static extern void InitMidiDriver();

    [DllImport("__Internal")]
    private static extern void cancleConnection();

    /// <summary>
    /// Runs on the first access to the type. It builds a persistent GameObject named
    /// "CommonInformation", so the object survives scene loads and can be found by that name.
    /// `AddComponent` creates a second instance without re-entering this constructor, because a
    /// static constructor runs only once.
    /// </summary>
    static CommonInformation()
    {
        GameObject obj = new GameObject("CommonInformation");
        DontDestroyOnLoad(obj);
        Instance = obj.AddComponent<CommonInformation>();
    }

    public event EnterForegroundDelegate EnterForegroundEvent;

    public void EnterForeground()
    {
        if (this.EnterForegroundEvent != null)
        {
            this.EnterForegroundEvent();
        }
    }

    /// <summary>
    /// Android asks the current activity to open a BLE connection, and iOS initialises the native
    /// BLE driver. Any other platform does nothing. Results arrive later through `BleSearchResult`
    /// or `BleSearchFail`.
    /// </summary>
    public void BeginScanBluetooth()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            androidJavaObject.Call("createbleConnection");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            InitBleDriver();
        }
    }

    public void ConnectBlue(string text)
    {
        this.blueTag = text;
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            androidJavaObject.Call("connected", text);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ConnectBTDevice(text);
        }
    }

    public event GetBlueStatusDelegate GetBlueStatusEvent;

    /// <summary>
    /// Maps the native text to a bool: "true" gives true, and anything else, including an empty
    /// string, gives false.
    /// </summary>
    public void GetBlueStatus(string msg)
    {
        bool status = false;
        if (msg == "true")
        {
            status = true;
        }
        if (this.GetBlueStatusEvent != null)
        {
            this.GetBlueStatusEvent(status);
        }
    }

    public event ConnectStateChangeDelegate ConnectStateChange;

    /// <summary>
    /// Clears the connection type only when Bluetooth is the active transport. A Bluetooth close
    /// notice therefore cannot reset an active USB or MIDI connection, yet `ConnectStateChange`
    /// fires in either case.
    /// </summary>
    public void BleCloseLitener(string msg)
    {
        Debug.Log(msg);
        ToastMessage.ShowMessage(msg, "Canvas", 2000);
        if (GlobalDataHandle.ConnectType == ConnectType.BLUETOOTH)
        {
            GlobalDataHandle.ConnectType = ConnectType.NONE;
        }
        if (this.ConnectStateChange != null)
        {
            this.ConnectStateChange();
        }
    }

    public event BleSearchFailDelegate BleSearchFailEvent;

    public void BleSearchFail(string msg)
    {
        if (this.BleSearchFailEvent != null)
        {
            this.BleSearchFailEvent();
        }
    }

    public event BleSearchResultDelegate BleSearchResultEvent;

    public void BleSearchResult(string msg)
    {
        Debug.Log("BleSearchResult " + msg);
        if (this.BleSearchResultEvent != null)
        {
            this.BleSearchResultEvent(msg);
        }
    }

    /// <summary>
    /// On success, shows a toast and marks Bluetooth as active. On failure, resets to NONE only
    /// when Bluetooth was the active type. The change event fires either way.
    /// </summary>
    public void BleConnectListener(string msg)
    {
        if (msg == "true")
        {
            ToastMessage.ShowMessage("蓝牙设备连接成功", "Canvas", 2000);
            GlobalDataHandle.ConnectType = ConnectType.BLUETOOTH;
        }
        else if (GlobalDataHandle.ConnectType == ConnectType.BLUETOOTH)
        {
            GlobalDataHandle.ConnectType = ConnectType.NONE;
        }
        if (this.ConnectStateChange != null)
        {
            this.ConnectStateChange();
        }
    }

    public void CloseBleConnect()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            androidJavaObject.Call("CloseConnect");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            cancleConnection();
        }
    }

    public void ConnectUsb()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject androidJavaObject = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            androidJavaObject.Call("createusbConnection");
        }
    }

    /// <summary>
    /// Switches to USB only from NONE or BLUETOOTH, closing Bluetooth first in the latter case.
    /// When USB or MIDI is already active, the call does nothing.
    /// </summary>
    public void UsbJoin()
    {
        if (GlobalDataHandle.ConnectType == ConnectType.NONE)
        {
            this.ConnectUsb();
        }
        else if (GlobalDataHandle.ConnectType == ConnectType.BLUETOOTH)
        {
            this.CloseBleConnect();
            this.ConnectUsb();
        }
    }

    /// <summary>
    /// Mirrors `BleConnectListener` for USB: a failure resets to NONE only when USB was the active
    /// transport.
    /// </summary>
    public void UsbConnectListener(string msg)
    {
        if (msg == "true")
        {
            ToastMessage.ShowMessage("USB设备连接成功", "Canvas", 2000);
            GlobalDataHandle.ConnectType = ConnectType.USB;
        }
        else if (GlobalDataHandle.ConnectType == ConnectType.USB)
        {
            GlobalDataHandle.ConnectType = ConnectType.NONE;
        }
        if (this.ConnectStateChange != null)
        {
            this.ConnectStateChange();
        }
    }

    public void UsbConnectClose(string msg)
    {
        Debug.Log(msg);
        ToastMessage.ShowMessage(msg, "Canvas", 2000);
        if (GlobalDataHandle.ConnectType == ConnectType.USB)
        {
            GlobalDataHandle.ConnectType = ConnectType.NONE;
        }
        if (this.ConnectStateChange != null)
        {
            this.ConnectStateChange();
        }
    }

    public event GetKeyboardMessageDelegate GetKeyboardMessageEvent;

    /// <summary>
    /// Any key data that arrives while no transport is recorded is treated as a Bluetooth
    /// connection. `BleConnectListener("true")` then shows the connected toast and raises
    /// `ConnectStateChange` before the message is forwarded.
    /// </summary>
    public void GetKeyboardMessage(string msg)
    {
        Debug.Log(msg);
        if (GlobalDataHandle.ConnectType == ConnectType.NONE)
        {
            this.BleConnectListener("true");
        }
        if (DebugPanel.Instance)
        {
            DebugPanel.Instance.Output(msg);
        }
        if (this.GetKeyboardMessageEvent != null)
        {
            this.GetKeyboardMessageEvent(msg);
        }
    }

    /// <summary>
    /// iOS starts the native MIDI driver. Every other platform falls back to `ConnectUsb`, which
    /// acts only on Android, so desktop and editor builds do nothing here.
    /// </summary>
    public void InitMidi()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Debug.Log("InitMidiDriver");
            InitMidiDriver();
        }
        else
        {
            ConnectUsb();
        }
    }

    /// <summary>
    /// A successful MIDI connection closes any active Bluetooth link before claiming the connection
    /// type. A disconnect resets the type to NONE only when MIDI was the active transport.
    /// </summary>
    public void MidiConnnectListen(string msg)
    {
        if (msg == "true")
        {
            ToastMessage.ShowMessage("midi设备连接成功", "Canvas", 2000);
            if (GlobalDataHandle.ConnectType == ConnectType.BLUETOOTH)
            {
                this.CloseBleConnect();
            }
            GlobalDataHandle.ConnectType = ConnectType.MIDI;
        }
        else
        {
            ToastMessage.ShowMessage("断开midi连接", "Canvas", 2000);
            if (GlobalDataHandle.ConnectType == ConnectType.MIDI)
            {
                GlobalDataHandle.ConnectType = ConnectType.NONE;
            }
        }
        if (this.ConnectStateChange != null)
        {
            this.ConnectStateChange();
        }
    }

    /// <summary>
    /// Holds one discovered device's `mac` and `name`. `BlueInfoList` pairs a `size` count with the
    /// list of devices.
    /// </summary>
    public class BlueInfo
    {
        public string mac;

        public string name;
    }

    public class BlueInfoList
    {
        public int size;

        public List<BlueInfo> list;
    }

    public delegate void BleSearchFailDelegate();

    public delegate void BleSearchResultDelegate(string msg);

    public delegate void ConnectStateChangeDelegate();

    /// <summary>
    /// Values stored in `GlobalDataHandle.ConnectType`. NONE is the default, because it is the
    /// first member.
    /// </summary>
    public enum ConnectType
    {
        NONE,
        BLUETOOTH,
        USB,
        MIDI
    }

    public delegate void EnterForegroundDelegate();

    public delegate void GetBlueStatusDelegate(bool status);

    public delegate void GetKeyboardMessageDelegate(string keyids);
}
