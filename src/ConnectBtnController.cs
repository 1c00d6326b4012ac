/*
 * Drives the piano-connection button, whose sprite shows connected or not connected, and whose
 * click either toasts the current connection or opens the Bluetooth panel. The sprite is refreshed
 * from Start, from the CommonInformation ConnectStateChange event, and from Update whenever
 * GlobalDataHandle.ConnectType differs from the cached conType. On iPhone the click starts the
 * native BLE driver through an __Internal import, instead of calling the panel's status method.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;

public class ConnectBtnController : MonoBehaviour
{

    public Toggle tgBT;

    public Toggle tgUsb;
    public GameObject panel;

    public Button btnClose;

    public GameObject btPanel;

    /// <summary>
    /// Last connection type applied to the sprite; Update compares against it so the sprite is
    /// reloaded only on a change.
    /// </summary>
    private CommonInformation.ConnectType conType;

    private UserPreferenceUtil up;

    private bool conState;

    [DllImport("__Internal", EntryPoint = "InitBleDriver")]
    private static extern void InitBleDriver();

    [DllImport("__Internal", EntryPoint = "GetPeripheralState")]
    private static extern int GetPeripheralState();

    void Start()
    {
        up = GlobalDataHandle.getUserPreferenceUtil;
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
        refreshBtnStatus();

        // The handler is removed again in OnDestroy, so the shared event never calls into a
        // destroyed button.
        CommonInformation.Instance.ConnectStateChange += refreshBtnStatus;
    }

    void OnDestroy()
    {
        CommonInformation.Instance.ConnectStateChange -= refreshBtnStatus;
    }

    void Update()
    {
        // 每帧检测状态
        if (GlobalDataHandle.ConnectType != conType)
        {
            refreshBtnStatus();
        }
    }

    /// <summary>
    /// 刷新控制器按钮状态
    /// </summary>
    private void refreshBtnStatus()
    {
        Button btn = gameObject.GetComponent<Button>();
        Image im = btn.GetComponent<Image>();
        // Cached before the check, so Update stays quiet until the type changes again.
        conType = GlobalDataHandle.ConnectType;
        // Any type other than NONE counts as connected, including Bluetooth, USB and MIDI.
        if (GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE)
        {
            if (im != null)
            {
                im.sprite = Resources.Load<Sprite>("Texture/CommonUI/BlueTooth/已连接");
            }
        }
        else
        {
            if (im != null)
            {
                im.sprite = Resources.Load<Sprite>("Texture/CommonUI/BlueTooth/未连接");
            }
        }
    }

    /// <summary>
    /// USB wins if both toggles are on. USB is saved and connected only on Android, and only while
    /// nothing is connected. Bluetooth saves its type and opens the panel. The chooser panel is
    /// closed in every case.
    /// </summary>
    void OnToggle()
    {
        if (tgUsb.isOn)
        {
            string connType = "usb";
            if (Application.platform == RuntimePlatform.Android)
            {
                up.SetPianoConnType(connType);
                if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE)
                {
                    KbdReciver.Instance.connect(connType);
                }
            }
        }
        else if (tgBT.isOn)
        {
            // 蓝牙连接
            string connType = "bluetooth";
            up.SetPianoConnType(connType);
            if (btPanel != null)
            {
                btPanel.SetActive(true);
                btPanel.GetComponent<BTConnectPanel>().GetBlueStatus("false");
            }
        }
        OnClose();
    }

    private void OnClose()
    {
        panel.SetActive(false);
        tgBT.onValueChanged.RemoveAllListeners();
        tgBT.onValueChanged.RemoveAllListeners();
    }

    private void btnClick(GameObject button)
    {
        // An existing connection ends the click early with a toast naming its type.
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH)
        {
            ToastMessage.ShowMessage("已连接蓝牙设备","Canvas",2000);
            return;
        }else if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.USB)
        {
            ToastMessage.ShowMessage("已连接USB设备", "Canvas", 2000);
            return;
        }else if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.MIDI)
        {
            ToastMessage.ShowMessage("已连接Midi设备", "Canvas", 2000);
            return;
        }
        // On iPhone with nothing connected, the BLE driver is started and the panel opened with
        // both toggles hidden. The code below never runs on iPhone.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE)
            {
                InitBleDriver();
                btPanel.SetActive(true);
                tgBT.gameObject.SetActive(false);
                tgUsb.gameObject.SetActive(false);
                ToastMessage.ShowMessage("正在搜索钢琴...", "Canvas", 2000);
            }
            return;
        }
        // Other platforms open the Bluetooth panel and pass it the string "false".
        btPanel.SetActive(true);
        btPanel.GetComponent<BTConnectPanel>().GetBlueStatus("false");
    }


    /// <summary>
    /// 连接监听主体方法
    /// </summary>
    /// <param name="msg">连接监听</param>
    public void ConnectListener(string msg)
    {
        // Only the exact string "true" counts as success; any other message, including null, shows
        // the failure toast.
        if (msg == "true")
        {
            ToastMessage.ShowMessage("钢琴连接成功", "Canvas",2000);
        }else
        {
            ToastMessage.ShowMessage("钢琴连接失败", "Canvas", 2000);
        }
        
    }

}
