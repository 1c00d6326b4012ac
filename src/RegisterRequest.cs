/*
 * Registers a phone number by posting it with two codes and, on a result of "200", signs the user
 * in: token and sign go to GlobalDataHandle, the online flags are set and the phone and token are
 * saved as user preferences. Any other result shows the server's message as a toast. The listener
 * gets the parsed reply, or null on a transport error or timeout.
 */
using UnityEngine;
using System.Collections;
using LitJson;





public class RegisterRequest : UnitySingleton<RegisterRequest>
{
	
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack = false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;


	bool inRequest=false;
	/// <summary>
	/// Only one registration runs at a time; inRequest is cleared when the reply is handled or when
	/// the 7-second timer ends.
	/// </summary>
	public void Request(string phone, string authCode,string code,RequestCallBackDelegate listen = null)
	{
		
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			return;
		}
		
		if (inRequest)
		{
			ToastMessage.ShowMessage("正在请求数据,请勿重复点击!", "Canvas", 2000);
			return;
		}
		
		RequestCallBack = listen;
		requestBack = false;
		inRequest = true;
		requestIenum = HttpGet(phone ,authCode,code);
		StartCoroutine(requestIenum);

		timeoutlenum = TimeOut();
		StartCoroutine(timeoutlenum);
	}

	/// <summary>
	/// Seven seconds without a reply stops the request, shows a network toast and calls back with
	/// null.
	/// </summary>
	IEnumerator TimeOut()
	{
		yield return new WaitForSeconds(7);
		if (!requestBack)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			StopCoroutine(requestIenum);
			if (RequestCallBack != null)
			{
				RequestCallBack(null);
			}
		}
		
		inRequest=false;
	}
	
	IEnumerator HttpGet(string phone, string authCode,string code)
	{
		WWWForm form = new WWWForm();
		
		
		Debug.Log("phone = "+phone);
		form.AddField("phone", phone);
		form.AddField("authCode", authCode);
		form.AddField("code", code);
		WWW wwwData = new WWW(GlobalInfomationUtilClass .RegisterUrl, form);
		yield return wwwData;
		JsonData jd = null;
		
		if (wwwData.isDone)
		{
			// Marks the reply as arrived so the timer, if it still runs, leaves the post alone.
			requestBack=true;
			if(wwwData.error!=null)
			{
				
				Debug.Log("数据请求错误");
			}
			else
			{
				jd=JsonMapper.ToObject(wwwData.text);
				JsonData result=jd["result"];
				if(result.ToString()=="200")
				{
					Debug.Log("RegisterRequest Success");
					
					string token = jd["token"].ToString();
					string sign = jd["sign"].ToString();
					GlobalDataHandle.Token=token;
					GlobalDataHandle.Sign=sign;
					GlobalDataHandle.Online = true;
					GlobalDataHandle.Outline = false;
					
					// Saves the phone as it was entered, not a value from the reply.
					GlobalDataHandle.getUserPreferenceUtil.SetUserInfo(phone,token);

				}
				else
				{
					ToastMessage.ShowMessage(jd["message"].ToString(), "Canvas", 2000);
				}
			}
		}
		
		if (RequestCallBack != null)
		{
			RequestCallBack(jd);
		}
		// Clears the guard and stops the timer; if the timer had already ended, stopping it has no
		// effect.
		inRequest=false;
		StopCoroutine(timeoutlenum);
	}
	
}
