/*
 * Posts the stored token with a device type, channel and version number to the version-check
 * address and hands the parsed JSON to one listener. Request refuses to start, and shows a toast,
 * when the device reports no network or while an earlier call is still marked in progress. HttpGet
 * and a seven-second TimeOut run side by side and share the inRequest and requestBack flags. The
 * reply path stops the timer, and the timer stops the reply path.
 */
using UnityEngine; 
using System.Collections; 

public class CheckVesionRequest: UnitySingleton<CheckVesionRequest>
{
    IEnumerator requestIenum;
    IEnumerator timeoutlenum;
    private bool requestBack = false;
    /// <summary>
    /// Stays true from Request until the reply arrives or the timer runs out. Either path clears
    /// it, which lets the next Request through.
    /// </summary>
    private bool inRequest = false; 

    public delegate void RequestCallBackDelegate(LitJson.JsonData data);
    public event RequestCallBackDelegate RequestCallBack; 

    public void Request(string devtype,string channel,int version, RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
            return;
        }

        if (inRequest)
        {
            ToastMessage.ShowMessage("正在请求数据,请勿重复点击!", "Canvas", 2000f);
            return;
        }

        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet(devtype, channel,version);
        StartCoroutine(requestIenum);
        timeoutlenum = TimeOut();
        StartCoroutine(timeoutlenum);
    }

    IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(7f);
        // On timeout the listener is not called, so a caller waiting on it gets no answer for this
        // request.
        if (!requestBack)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000f);
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }

	IEnumerator HttpGet(string devtype,string channel,int version){
		WWWForm form = new WWWForm(); 
		form.AddField("token",GlobalDataHandle.Token); 
		form.AddField("devtype",devtype); 
		form.AddField("channel",(channel)); 
        form.AddField("version",version);

		WWW wwwData = new WWW(GlobalInfomationUtilClass.CheckVesionUrl, form); 
		yield return wwwData;
        LitJson.JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            Debug.Log(wwwData.text);
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 CheckVesionRequest");
                // Null tells the callback the request failed; an error body is not parsed.
                jd = null;
            }
            else
            {
                jd = LitJson.JsonMapper.ToObject(wwwData.text); 
                Debug.Log("Success CheckVesionRequest");
            }
        }
        if (RequestCallBack != null)
        {
            RequestCallBack(jd);
        }
        inRequest = false;
        StopCoroutine(timeoutlenum);
    }
}
