/*
 * Singleton panel that downloads or updates a course archive. ShowPanl must be called first: it
 * stores the server JSON, the completion callback and the button label, then resets the view and
 * checks reachability. The update button downloads data["zipUrl"] through CourseUpdateRequest,
 * feeding progress into the fill bar and passing the result on to the stored callback. Closing
 * during a download swaps to a continue-or-cancel panel, and cancelling stops the download and
 * hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class CourseUpdateController : UnitySingleton<CourseUpdateController>
{
    //刷新请求 的回调 关闭后再打开 课程可能已更新
    public delegate void DownloadCallBackDelegate(bool success);
    /// <summary>
    /// Assigned rather than added to in ShowPanl, so only the latest caller is notified.
    /// </summary>
    public event DownloadCallBackDelegate DownloadCallBackDel;
    
    
    //最上层界面
    public Button CloseBtn;
    public Button UpdateBtn;

    //提示界面
    public GameObject Panel1;

    //进度条界面
    public GameObject Panel2;

    //当前文本提示
    public Text ContentText;

    //进度条
    public GameObject LoadSliPanl;
    public Image LoadSliImg;
    public Text LoadTxt;


    //正在下载切关闭界面按钮
    public Button ContinueBtn;//继续下载
    public Button CancelBtn;//取消下载
    public Text BtnTxt;//btn文本

    //传参数据
    private JsonData data;

    /// <summary>
    /// These three flags are reset together in RefreshView and decide what the close and update
    /// buttons do.
    /// </summary>
    private bool inDownLoad = false;//是否在下载
    private bool showClosePanel = false;
    private bool canDownLoad = true;


	// Use this for initialization
	void Start () {
    
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        CloseBtn.onClick.AddListener(() => { CloseBtnClick(CloseBtn); });
        UpdateBtn.onClick.AddListener(() => { UpdateBtnClick(UpdateBtn); });

        ContinueBtn.onClick.AddListener(() => { ContinueBtnClick(ContinueBtn); });
        CancelBtn.onClick.AddListener(() => { CancelBtnClick(CancelBtn); });
    }

    /// <summary>
    /// 刷新页面 状态设置
    /// </summary>
    private void RefreshView()
    {
        LoadSliImg.fillAmount = 0;
        LoadSliPanl.SetActive(false);
        UpdateBtn.gameObject.SetActive(true);
        Panel1.SetActive(true);
        Panel2.SetActive(false);
        canDownLoad = true;
        inDownLoad = false;
        showClosePanel = false;
        RefreshNetWorkState();
    }

    /// <summary>
    /// 刷新网络状态
    /// </summary>
    private void RefreshNetWorkState()
    {
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            ContentText.text = "当前处于数据流量环境下";
            canDownLoad = true;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            ContentText.text = "当前处于WIFI环境下";
            canDownLoad = true;
        }
        else if (Application.internetReachability == NetworkReachability.NotReachable)
        { //没有连接到网络
            // With no network the download is blocked and the label changes, so the next update
            // click only rechecks reachability.
            ContentText.text = "网络异常请检查网络";
            BtnTxt.text = "重新连接";
            canDownLoad = false;
        }
    }

    /// <summary>
    /// 继续下载事件
    /// </summary>
    private void ContinueBtnClick(Button go)
    {
        Panel1.SetActive(true);
        Panel2.SetActive(false);

        showClosePanel = false;
    }

    /// <summary>
    /// 取消下载事件
    /// </summary>
    private void CancelBtnClick(Button go)
    {
        UnitySingleton<CourseUpdateRequest>.Instance.StopDownFile();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 显示关闭界面
    /// </summary>
    private void CloseBtnClick(Button go)
    {
        // While downloading, the first close press shows the continue/cancel prompt and a second
        // press returns to the progress view. With no download running, close hides the panel.
        if (showClosePanel)
        {
            Panel1.SetActive(true);
            Panel2.SetActive(false);
            showClosePanel = false;
        }
        else if (inDownLoad)
        {
            Panel1.SetActive(false);
            Panel2.SetActive(true);
            showClosePanel = true;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 更新 下载zip文件 到具体路径 （显示下载提示）
    /// </summary>
    private void UpdateBtnClick(Button go)
    {
        if (canDownLoad)
        {
            UpdateBtn.gameObject.SetActive(false);
            string url = data["zipUrl"].ToString();
            if (!url.StartsWith("http"))
            { 
                url="http://"+url;
            }
            Debug.Log(url);
            UnitySingleton<CourseUpdateRequest>.Instance.DownFile(url, DownLoadCallBack, ProListen);
            inDownLoad = true;
            LoadSliPanl.SetActive(true);
            LoadSliImg.fillAmount = 0;
        }else{
            RefreshNetWorkState();
        }
    }

    /// <summary>
    ///下载进度条
    /// </summary>
    /// <param name="progress"></param>
    private void ProListen(float progress)
    {
        // Truncates to a whole percent, so 0.456 shows 45%. From 1.0 onward the text switches to
        // the unzip message.
        int p = (int)(progress * 100);
        LoadSliImg.fillAmount = progress;
        if (p < 100)
        {
            LoadTxt.text = "下载中(" + p + "%)...";
        }
        else
        {
            LoadTxt.text = "解压中...";
        }
    }

    /// <summary>
    /// 设置界面
    /// </summary>
    public void ShowPanl(JsonData _data, int curVersion, DownloadCallBackDelegate listen = null)
    {
        data = _data;
        DownloadCallBackDel = listen;
        // A course with version 0 has no local copy, so the button says download; otherwise it
        // says update. Without a network the view's reconnect label replaces either.
        if (curVersion > 0)
        {
            BtnTxt.text = "更新";
        }
        else { 
            BtnTxt.text = "下载";
        }
        RefreshView();
    }

    /// <summary>
    /// 下载完成 回调
    /// </summary>
    private void DownLoadCallBack(bool success)
    {
        // Null when ShowPanl was given no listener, in which case the result is dropped.
        if (DownloadCallBackDel != null)
        {
            DownloadCallBackDel(success);
        }
    }

}
