using UnityEngine;
using System.Collections;
using LitJson;
using System.IO;
/// <summary>
/// Singleton that posts one recorded homework with its score; only one upload runs at a time,
/// guarded by inRequest.
/// </summary>
public class HomeworeUploadRequest : UnitySingleton<HomeworeUploadRequest>
{
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack = false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;

	bool inRequest=false;
	public void Request(int homeworkID, string msg, int score, string mp3, RequestCallBackDelegate listen = null)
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

		// Assigning replaces any earlier listener, so only the caller of this request is notified.
		RequestCallBack = listen;
		requestBack = false;
		inRequest = true;
		requestIenum = HttpGet(homeworkID,msg,score,mp3);
		StartCoroutine(requestIenum);
		timeoutlenum=TimeOut();
		StartCoroutine(timeoutlenum);
	}

	IEnumerator TimeOut()
	{
		// Seven seconds after start, the request is stopped and the caller gets null if no response
		// has arrived; inRequest is cleared either way.
		yield return new WaitForSeconds(7);
		if(!requestBack)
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


	IEnumerator HttpGet(int homeworkID, string msg, int score, string mp3)
	{
		WWWForm form = new WWWForm();

		Debug.Log("HttpGet mp3 = " + mp3);

		// On iPhone the passed path is ignored and the file is always read from temp.mp3 under
		// persistentDataPath.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			mp3 = Application.persistentDataPath + "/temp.mp3";
		}

		form.AddField("token", GlobalDataHandle.Token);
		form.AddField("id", homeworkID);
		form.AddField("msg", msg);
		form.AddField("score", score);

		// The whole file is read into memory before posting; a missing path throws here, the
		// coroutine ends and the timer calls back with null.
		FileStream sw = new FileStream(mp3, FileMode.Open);
		byte[] mp3Byte = new byte[sw.Length];
		sw.Read(mp3Byte, 0, mp3Byte.Length);
		form.AddBinaryData("music", mp3Byte, "test.mp3");
		Debug.Log("HomeworeUploadRequest get " + sw.Length);
		sw.Close();
		WWW wwwData = new WWW(GlobalInfomationUtilClass.HomeworkUploadURL, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{
			requestBack = true;
			Debug.Log("HomeworeUploadRequest back " + wwwData.text);
			// The body is parsed only after the error check, so an error page gives null.
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 HomeworeUploadRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);

				if (jd.ContainsKey("state") && jd["state"].ToString() == "1")
				{
					Debug.Log("Success HomeworeUploadRequest");
					// On state "1" the reply must carry progress and time as integers; they are
					// written into the selected music notice.
					int p = int.Parse(jd["progress"].ToString());
					int t = int.Parse(jd["time"].ToString());
					GlobalDataHandle.SelectedMusicNotice.progress = p;
					GlobalDataHandle.SelectedMusicNotice.times = t;
				}
			}
		}

		if (RequestCallBack != null)
		{
			RequestCallBack(jd);
		}
		inRequest=false;
		// Stops the timeout so it cannot stop a later request started after this one.
		StopCoroutine(timeoutlenum);
	}
}
