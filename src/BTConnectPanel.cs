using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Bluetooth panel of the connect button: scans, lists the pianos found as buttons and connects
/// the chosen one. It listens to CommonInformation only while it is open.
/// </summary>
public class BTConnectPanel : MonoBehaviour
{
    public Button btnClose;

    //搜索结果列表
    public GameObject Content;

    //列表项 (Button，子物体 "Text")
    public GameObject ItemPrefab;

    void Awake()
    {
        btnClose.onClick.AddListener(() => { ClosePanel(); });
    }

    void OnEnable()
    {
        CommonInformation.Instance.BleSearchResultEvent += OnSearchResult;
        CommonInformation.Instance.BleSearchFailEvent += OnSearchFail;
        CommonInformation.Instance.ConnectStateChange += OnConnectStateChange;
    }

    void OnDisable()
    {
        CommonInformation.Instance.BleSearchResultEvent -= OnSearchResult;
        CommonInformation.Instance.BleSearchFailEvent -= OnSearchFail;
        CommonInformation.Instance.ConnectStateChange -= OnConnectStateChange;
    }

    /// <summary>
    /// "false": no piano is connected, so the list is cleared and a new scan starts.
    /// </summary>
    public void GetBlueStatus(string msg)
    {
        ClearList();
        ToastMessage.ShowMessage("正在搜索钢琴...", "Canvas", 2000);
        CommonInformation.Instance.BeginScanBluetooth();
    }

    private void OnSearchResult(string msg)
    {
        ClearList();
        CommonInformation.BlueInfoList result = JsonMapper.ToObject<CommonInformation.BlueInfoList>(msg);
        foreach (CommonInformation.BlueInfo info in result.list)
        {
            GameObject item = Instantiate(ItemPrefab);
            item.name = info.name;
            item.transform.SetParent(Content.transform);
            item.transform.Find("Text").GetComponent<Text>().text = info.name;
            string mac = info.mac;
            item.GetComponent<Button>().onClick.AddListener(() => { CommonInformation.Instance.ConnectBlue(mac); });
        }
    }

    private void OnSearchFail()
    {
        ToastMessage.ShowMessage("未搜索到钢琴，请重试", "Canvas", 2000);
    }

    private void OnConnectStateChange()
    {
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH)
        {
            ClosePanel();
        }
    }

    private void ClearList()
    {
        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void ClosePanel()
    {
        gameObject.SetActive(false);
    }
}
