/*
 * Posts a phone number and code to the login address and, on a result of "200", stores the
 * returned token and sign in GlobalDataHandle, marks the user online and saves the phone and token
 * as user preferences. The post and a seven-second timer run as two coroutines; whichever finishes
 * first stops the other, and the listener gets the parsed reply or null.
 */
using UnityEngine;
using System.Collections;
using LitJson;



public class LoginRequest : UnitySingleton<LoginRequest>
{
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack=false;
	bool inRequest=false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;

	/// <summary>
	/// Only one login runs at a time; inRequest is cleared when the reply is handled or when the
	/// 7-second timer ends.
	/// </summary>
	public void Request(string name, string password, RequestCallBackDelegate listen=null)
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

		RequestCallBack=listen;
		requestBack = false;
		inRequest = true;
		requestIenum = HttpGet(name,password);
		StartCoroutine(requestIenum);

		timeoutlenum = TimeOut();
		StartCoroutine(timeoutlenum);
	}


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

	IEnumerator HttpGet(string name, string password)
	{
		WWWForm form = new WWWForm();


		Debug.Log("name = "+name);
		form.AddField("phone", name);
		form.AddField("code", password);
		WWW wwwData = new WWW(GlobalInfomationUtilClass .LogingURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			// Marks the reply as arrived so the timer, if it still runs, does not stop the post.
			requestBack=true;
			if(wwwData.error!=null)
			{
				
				Debug.Log("数据请求错误");
			}
			else
			{
				jd=JsonMapper.ToObject(wwwData.text);
				JsonData result=jd["result"];
				// Any other result shows the server's "message" as a toast; jd still goes to the
				// listener, so callers must check "result" themselves.
				if(result.ToString()=="200")
				{
					Debug.Log("Success");

					string token = jd["token"].ToString();
					string sign = jd["sign"].ToString();
					GlobalDataHandle.Token=token;
					GlobalDataHandle.Sign=sign;
					GlobalDataHandle.Online = true;
					GlobalDataHandle.Outline = false;

					GlobalDataHandle.getUserPreferenceUtil.SetUserInfo(name,token);

					//登陆成功将token保存在本地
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
		inRequest=false;
		StopCoroutine(timeoutlenum);
	}
		 
}
