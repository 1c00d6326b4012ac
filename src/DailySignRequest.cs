using UnityEngine; 
using System.Collections;

/// <summary>
/// Singleton that performs the daily check-in with the stored token. Each call starts its own post
/// and calls back its own listener. With no timer, the callback runs only once the server replies.
/// </summary>
public class DailySignRequest : UnitySingleton<DailySignRequest>
{ 

    public delegate void RequestCallBackDelegate(LitJson.JsonData data);
    public event RequestCallBackDelegate RequestCallBack; 

    public void Request(RequestCallBackDelegate listen = null)
    {
		if(Application.internetReachability != NetworkReachability.NotReachable){ 
			
		}else{
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
			return;
		} 
		 
		RequestCallBack = listen; 
		StartCoroutine (HttpGet()); 
		 
	}

    IEnumerator HttpGet()
    {
        RequestCallBackDelegate callBack = RequestCallBack;
        WWWForm form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.SignURL, form);
        yield return wwwData;
        LitJson.JsonData jd = null;
        if (wwwData.isDone)
        {
            // A state of "1" means the check-in succeeded. Other states, or none, still reach the
            // callback, while a transport error gives null.
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 DailySignRequest");
                jd = null;
            }
            else
            {
                jd = LitJson.JsonMapper.ToObject(wwwData.text);
                if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
                {
                    Debug.Log("Success DailySignRequest");
                }
            }
        }
        if (callBack !=null)
        {  
            callBack(jd);
        }
    }
}
