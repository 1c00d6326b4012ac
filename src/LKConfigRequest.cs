/*
 * Fetches the lesson configuration with the stored token, rebuilds GlobalDataHandle.MyConfig from
 * it and hands the parsed reply, or null on a transport error, to the listener. It uses a
 * one-at-a-time guard and a seven-second timer; on timeout the post is stopped and the listener is
 * not called.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

public class LKConfigRequest:UnitySingleton<LKConfigRequest>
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
		WWW wwwData = new WWW(GlobalInfomationUtilClass.LKConfigUrl, form);
		Debug.Log(GlobalInfomationUtilClass.LKConfigUrl);
		yield return wwwData;
		JsonData jd = null;
		
		if (wwwData.isDone)
		{
			requestBack = true;
			Debug.Log("xxx "+wwwData.text);
			// The raw body is written to a file in persistent storage on every completed reply,
			// before the error check.
			Tool.CreateFile(Application.persistentDataPath+"/xxx.txt",wwwData.bytes);
			
			if (wwwData.error != null)
			{
				Debug.Log("数据请求错误 LKConfigRequest");
				jd = null;
			}
			else
			{
				// The reply is parsed and the config rebuilt only when there is no transport error;
				// callers get null otherwise.
				jd = JsonMapper.ToObject(wwwData.text);
				UpdateConfig(jd);
			
				Debug.Log("Success LKConfigRequest");
			}
		}
		

			
			if (RequestCallBack != null)
			{
				RequestCallBack(jd);
			}

		
		inRequest=false;
		StopCoroutine(timeoutlenum);
	}
	/// <summary>
	/// Builds a fresh LKConfig with one BookConfig per entry under "books" and one CourseCell per
	/// entry under each book's "courses", then replaces MyConfig whole.
	/// </summary>
	void UpdateConfig(JsonData data){
		LKConfig config = new LKConfig ();
		config.bookConfigList = new List<BookConfig> ();
		JsonData bookList = data ["books"];
		if (bookList != null) {
			for(int s =0;s<bookList.Count;s++){
				BookConfig bookConfig = new BookConfig();
				bookConfig.courseList = new List<CourseCell>();
				JsonData courseList = bookList[s]["courses"];
				if(courseList != null){
					for(int t=0;t<courseList.Count;t++){
						JsonData course = courseList[t];
						CourseCell cource = new CourseCell();
						int musicId = 0;
						string musicName = string.Empty;

						// A course without a first music id or a name keeps id 0 or an empty name;
						// the exception is only logged, so the remaining courses are still read.
						try{
							musicId = int.Parse( course["musics"][0]["id"].ToString());
							musicName = course["name"].ToString();

						}catch(System.Exception e){
							Debug.Log(e.Message);
						}
						cource.id = musicId;
						cource.name = musicName;
						// Local course data is looked up by 1-based positions, so the third course
						// of the first book is (1, 3); its version is copied only when such data
						// exists.
						CourseData coureseData = ConfigDataHandle.Instance.LoadCouseData(s+1,t+1);
						
						if(coureseData != null){
							cource.version = coureseData.version;
						}

						bookConfig.courseList.Add(cource);
					}
				}
				config.bookConfigList.Add(bookConfig);
			}
		}
		GlobalDataHandle.MyConfig = config;
	}
}
