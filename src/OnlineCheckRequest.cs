/*
 * Checks with the server whether a phone and sign are still accepted, passing the parsed reply or
 * null to the listener. A result of "409" logs the user out: the online flags flip, saved user
 * info is blanked, global data is reset and the loading scene is opened toward the login scene.
 */
using UnityEngine;
using System.Collections;
using LitJson;





public class OnlineCheckRequest : UnitySingleton<OnlineCheckRequest>
{
	
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack = false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;


	bool inRequest=false;
	/// <summary>
	/// No in-progress guard here: a second call replaces the listener and the stored coroutine
	/// handles while the first post may still run.
	/// </summary>
	public void Request(string phone,string sign,RequestCallBackDelegate listen = null)
	{
		
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			return;
		}
		
		RequestCallBack = listen;
		requestBack = false;
		inRequest = true;
		requestIenum = HttpGet(phone,sign);
		StartCoroutine(requestIenum);

		timeoutlenum = TimeOut();
		StartCoroutine(timeoutlenum);
	}
	
	
	/// <summary>
	/// Unlike the other timeouts, this one shows no toast when it stops the request; the caller
	/// gets null.
	/// </summary>
	IEnumerator TimeOut()
	{
		yield return new WaitForSeconds(7);
		if (!requestBack)
		{
			StopCoroutine(requestIenum);
			if (RequestCallBack != null)
			{
				RequestCallBack(null);
			}
		}
		
		inRequest=false;
	}
	
	IEnumerator HttpGet(string phone,string sign)
	{
		WWWForm form = new WWWForm();
		
		
		Debug.Log("phone = "+phone);
		form.AddField("phone", phone);
		form.AddField("sign", sign);
		WWW wwwData = new WWW(GlobalInfomationUtilClass .OnlineUrl, form);
		yield return wwwData;
		JsonData jd = null;
		
		if (wwwData.isDone)
		{
			requestBack=true;
			if(wwwData.error!=null)
			{
				
				Debug.Log("数据请求错误");
			}
			else
			{
				jd=JsonMapper.ToObject(wwwData.text);
				// Results other than "200" and "409" cause no action here.
				JsonData result=jd["result"];
				if(result.ToString()=="200")
				{
					
					Debug.Log("OnlineCheckRequest Success");
					
				}
				else if(result.ToString()=="409")
				{
					//签名过期
					GlobalDataHandle.Online = false;
					GlobalDataHandle.Outline = true;
					GlobalDataHandle.getUserPreferenceUtil.SetUserInfo("","");
					GlobalDataHandle.LoginOutReSetData();
					// The scene load is deferred, so the listener below still receives the 409
					// reply.
					LoadManager.LoadLoadingScene("LoginScene");
				}
			}
		}
		
		if (RequestCallBack != null)
		{
			RequestCallBack(jd);
		}
		inRequest=false;
		StopCoroutine(timeoutlenum);
	}
	
}
