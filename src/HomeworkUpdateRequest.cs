/*
 * Posts the stored token to the homework address, one request at a time, and passes the parsed
 * JSON reply, or null on a transport error, to the listener given to Request. Request starts two
 * coroutines that share requestBack and inRequest: the post sets requestBack and stops the timer
 * when a reply arrives.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class HomeworkUpdateRequest : UnitySingleton<HomeworkUpdateRequest>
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

	/// <summary>
	/// After seven seconds without a reply the post is stopped and a toast shown, but the listener
	/// is not called; inRequest is cleared either way.
	/// </summary>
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
		WWW wwwData = new WWW(GlobalInfomationUtilClass.HomeworkURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			requestBack = true;
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 HomeUpdateRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
				if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
				{
					Debug.Log("Success HomeUpdateRequest");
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
