/*
 * Asks the server to send a code to a phone number and reports the outcome with toasts: one on a
 * transport error, another on a result of "200". A one-at-a-time guard and a seven-second timer
 * apply, and on timeout the listener is not called.
 */
using UnityEngine;
using System.Collections;
using LitJson;


public class VerifyRequest : UnitySingleton<VerifyRequest>
{
	IEnumerator requestIenum;
	IEnumerator timeoutlenum;
	bool requestBack = false;
	public delegate void RequestCallBackDelegate(JsonData data);
	public event RequestCallBackDelegate RequestCallBack;
	bool inRequest=false;
	/// <summary>
	/// Returns true only when the post was started; false means no network or a request already
	/// running, each shown as a toast.
	/// </summary>
	public bool Request(string phone, RequestCallBackDelegate listen = null)
	{

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			return false;
		}

		if (inRequest) {
			ToastMessage.ShowMessage ("正在请求数据,请勿重复点击!", "Canvas", 2000);
			return false;
		}

		RequestCallBack = listen;
		requestBack = false;
		inRequest = true;
		requestIenum = HttpGet(phone);
		StartCoroutine(requestIenum);

		timeoutlenum = TimeOut();
		StartCoroutine(timeoutlenum);

		return true;
	}


	IEnumerator TimeOut()
	{
		yield return new WaitForSeconds(7);
		if (!requestBack)
		{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
			StopCoroutine(requestIenum);

		}

		inRequest=false;
	}

	IEnumerator HttpGet(string phone)
	{
		WWWForm form = new WWWForm();
		form.AddField("phone", phone);
		WWW wwwData = new WWW(GlobalInfomationUtilClass .VerifyUrl, form);
		yield return wwwData;
		JsonData jd = null;

		if (wwwData.isDone)
		{

			requestBack=true;
			Debug.Log("xxx "+wwwData.text);
			// Parsed only after the error check, so an error page is not read.
			if(wwwData.error!=null)
			{

				Debug.Log("数据请求错误 VerifyRequest");
				ToastMessage.ShowMessage( "验证码发送失败", "Canvas", 2000);
				jd = null;

			}
			else
			{
				jd=JsonMapper.ToObject(wwwData.text);
				JsonData result=jd["result"];
				// Results other than "200" show no toast; the listener still gets the reply and
				// must check it.
				if(result.ToString()=="200")
				{
					Debug.Log("Success VerifyRequest");
					ToastMessage.ShowMessage( "验证码发送成功", "Canvas", 2000);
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
