/*
 * Posts the stored token with a year and month to the sign-history address and passes the parsed
 * JSON to one listener. Request turns calls away with a toast when there is no network or when a
 * fetch is already running. The posting coroutine and a seven-second timer are kept as enumerators
 * so each can stop the other, and the two share requestBack and inRequest.
 */
using UnityEngine; 
using System.Collections; 

public class DailySignHistoryRequest: UnitySingleton<DailySignHistoryRequest> 
{ 
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	private bool requestBack = false;
	/// <summary>
	/// Cleared by whichever of HttpGet and TimeOut finishes; until then a second Request is
	/// refused.
	/// </summary>
	private bool inRequest = false;

    public delegate void RequestCallBackDelegate(LitJson.JsonData data);
    public event RequestCallBackDelegate RequestCallBack; 

    public void Request( int year,int mon,RequestCallBackDelegate listen = null)
    { 
		if(Application.internetReachability != NetworkReachability.NotReachable){ 

		}else{ 
            ToastMessage.ShowMessage ("请检查网络连接", "Canvas" , 2000f); 
			return;
		} 

		if (inRequest) { 
			ToastMessage.ShowMessage ("正在请求数据,请勿重复点击!", "Canvas" , 2000f); 
			return;
		} 
		 
		RequestCallBack = listen; 
		requestIenum = HttpGet (year,mon);  
		requestBack = false; 
		inRequest = true; 
		StartCoroutine (requestIenum); 
		timeoutlenum = TimeOut ();
		StartCoroutine (timeoutlenum); 
	}

	/// <summary>
	/// Runs to its end only when no reply arrives first, since HttpGet stops it. In that case the
	/// post is stopped and the listener is never called.
	/// </summary>
	IEnumerator TimeOut(){
		yield return new WaitForSeconds(7f); 
		if(!requestBack){
            ToastMessage.ShowMessage ("请检查网络连接", "Canvas" , 2000f); 
			StopCoroutine (requestIenum);
		}
		inRequest = false;
	}

    IEnumerator HttpGet( int year,int mon)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        form.AddField("year", year);
        form.AddField("month", mon);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.SignHistoryURL, form);
        yield return wwwData;
        LitJson.JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            // A state of "1" marks success. Other states, or none, still reach the callback with the
            // parsed JSON; only a transport error turns it into null.
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 DailySignHistoryRequest");
                jd = null;
            }
            else
            {
                jd = LitJson.JsonMapper.ToObject(wwwData.text);
                if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
                {
                    Debug.Log("Success DailySignHistoryRequest");
                }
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
