/*
 * Posts the stored token to the user data address, one request at a time, and passes the parsed
 * JSON reply, or null on a transport error, to the listener. The post and a seven-second timer run
 * side by side; a reply stops the timer, and a timeout stops the post and shows a toast without
 * calling the listener.
 */
using UnityEngine;
using System.Collections;
using LitJson;





public class UserInfoRequest : UnitySingleton<UserInfoRequest>
{
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack = false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;

	bool inRequest=false;
	public void Request(RequestCallBackDelegate listen = null)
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
		requestIenum = HttpGet();
		StartCoroutine(requestIenum);
		timeoutlenum=TimeOut();
		StartCoroutine(timeoutlenum);
	}

	IEnumerator TimeOut()
	{
		yield return new WaitForSeconds(7);
		if(!requestBack)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			StopCoroutine(requestIenum);
		}

		inRequest=false;
	}


	IEnumerator HttpGet()
	{
		WWWForm form = new WWWForm();

		form.AddField("token", GlobalDataHandle.Token);
		WWW wwwData = new WWW(GlobalInfomationUtilClass.UserDataURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			requestBack = true;
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 UserInfoRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
				
				// A "state" of "1" is only logged; the reply reaches the listener whatever its
				// state.
				if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
				{
					Debug.Log("Success UserInfoRequest");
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
