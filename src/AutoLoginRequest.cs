/*
 * Posts a phone number and token to the auto-login address and passes the parsed reply to one
 * listener. Request starts two coroutines together. HttpGet posts the form and, on a 200 result,
 * stores the new sign, the token and the online flag in GlobalDataHandle. TimeOut waits seven
 * seconds. Whichever finishes first stops the other through the stored enumerators, and
 * requestBack tells the timer that a reply has already come.
 */
using UnityEngine; 
using System.Collections; 

public class AutoLoginRequest: UnitySingleton<AutoLoginRequest>
{ 
    IEnumerator requestIenum;
    IEnumerator timeoutlenum;
    private bool requestBack = false;
    private bool inRequest = false; 

    public delegate void RequestCallBackDelegate(LitJson.JsonData data); 
    public event RequestCallBackDelegate RequestCallBack;

    public void Request(string phone, string token, RequestCallBackDelegate listen = null){
		if(Application.internetReachability != NetworkReachability.NotReachable){ 
			
		}else{ 
			ToastMessage.ShowMessage("请检查网络连接", "Canvas",2000f);
			return;
		}

        // Assigning here replaces any earlier listener, so only the latest caller is called back.
        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
		requestIenum = HttpGet (phone,token);
		StartCoroutine (requestIenum); 
		timeoutlenum = TimeOut ();
		StartCoroutine (timeoutlenum); 
	} 

	/// <summary>
	/// Gives the request 7 seconds. If no reply has come by then, it shows the network notice,
	/// stops the request and calls back with null.
	/// </summary>
	IEnumerator TimeOut(){
		yield return new WaitForSeconds(7f); 
		if(!requestBack){
			ToastMessage.ShowMessage("请检查网络连接", "Canvas",2000f); 
			StopCoroutine (requestIenum);
			if (RequestCallBack != null) {
				RequestCallBack(null);
			}
		}
        inRequest = false;
	}

	IEnumerator HttpGet(string  phone,string  token){
        WWWForm form = new WWWForm();
        Debug.Log("phone = " + phone);
		form.AddField("phone",phone); 
		form.AddField("token",token); 

		WWW wwwData = new WWW(GlobalInfomationUtilClass.AutoLoginUrl, form); 
		yield return wwwData; 
        LitJson.JsonData jd = null;
        if (wwwData.isDone) {  
            requestBack = true;
			if (wwwData.error != null) { 
				Debug.Log("数据请求错误"); 
			}else if((jd = LitJson.JsonMapper.ToObject(wwwData.text))["result"].ToString() == "200"){ 
				Debug.Log("AutoLoginRequest Success");
                GlobalDataHandle.Sign = jd["newSign"].ToString();
				GlobalDataHandle.Token = token;
                GlobalDataHandle.Online = true ;
			}else{
				ToastMessage.ShowMessage(jd["message"].ToString(),"Canvas",2000f);
			}
		}
        if (RequestCallBack != null) {  
            RequestCallBack(jd);
        }
        inRequest = false; 
        StopCoroutine(timeoutlenum);
    }
}
