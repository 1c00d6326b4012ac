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

		// Replaces any earlier listener, so concurrent calls notify only the latest caller,
		// possibly twice.
		RequestCallBack = listen;

		StartCoroutine(HttpGet());
	}


	IEnumerator HttpGet()
	{
		WWWForm form = new WWWForm();
		
		form.AddField("token", GlobalDataHandle.Token);
		WWW wwwData = new WWW(GlobalInfomationUtilClass.PracticeMusicURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			// Parsed before the error check; on a transport error the callback gets null.
			jd = JsonMapper.ToObject(wwwData.text);
			JsonData state = jd["state"];
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 MusicPracticeRequest");
				jd = null;
			}
			else
			{

			
				if (state.ToString() == "1")
				{
					Debug.Log("Success MusicPracticeRequest");
				}
			}
		}

		if (RequestCallBack != null)
		{
			RequestCallBack(jd);
		}
	}
}
