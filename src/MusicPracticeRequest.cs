using UnityEngine;
using System.Collections;
using LitJson;

/// <summary>
/// Singleton that fetches practice pieces; it has no timeout and no duplicate-request guard.
/// </summary>
public class MusicPracticeRequest : UnitySingleton<MusicPracticeRequest>
{

	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;

	public void Request(RequestCallBackDelegate listen = null)
	{

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			return;
		}

		// Each post keeps the listener it was started with, so concurrent calls each notify their
		// own caller.
		RequestCallBack = listen;

		StartCoroutine(HttpGet());
	}


	IEnumerator HttpGet()
	{
		RequestCallBackDelegate callBack = RequestCallBack;
		WWWForm form = new WWWForm();
		
		form.AddField("token", GlobalDataHandle.Token);
		WWW wwwData = new WWW(GlobalInfomationUtilClass.PracticeMusicURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			// Parsed only without a transport error; on one the callback gets null.
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 MusicPracticeRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
			
				if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
				{
					Debug.Log("Success MusicPracticeRequest");
				}
			}
		}

		if (callBack != null)
		{
			callBack(jd);
		}
	}
}
