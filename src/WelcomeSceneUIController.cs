/*
 * Runs the welcome screen's login and registration panels. On wake it wires every button and asks
 * the server whether a newer build exists, and on Android it quits on a double back press. A saved
 * username read in Start turns on auto-login, which runs once the version check comes back clean
 * or the update dialog is closed. Login, auto-login and registration all end in one shared
 * callback that either loads the course scene or re-enables the buttons and ends any
 * verification-code countdown. Also declares the CLEF_ST struct and the PRATICE_TYPE enum.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MusicXml;
using MusicXml.Domain;
using MusicXml.Parser;
using System.Collections.Generic;
using LitJson;

public class WelcomeSceneUIController : UIManager {

	public GameObject LoginBtn;
	public InputField NameInput;
	public InputField PasswordInput;
	public GameObject CheckVesionPanl;
	public Text ShowVesionText;
	public Text DescribeText;
	public Text CodeTimeText;
	public GameObject UpdateBtn;
	public GameObject CloseBtn;
	public GameObject CodeBtn;
	public Button RegisterOpenBtn;
    public Button BackBtn;
    public Button Reg_CodeBtn;
	public Button RegisterBtn;
	public InputField PhoneInput;
	public InputField AuthCodeInput;
	public InputField CodeInput;
    public GameObject LoginPanl;
    public GameObject RegissterPanl;

    private LoginInfo userInfo;
	private bool autoLogin;
	private int codeTimeCount = 0;
	private string openUrl = string.Empty;
		
	void Awake () {
        CommonInformation.Instance.InitMidi();
		Input.multiTouchEnabled = false;
		LoginBtn.GetComponent<Button>().onClick.AddListener (delegate {
			UserLogin (LoginBtn);
		});
		CodeBtn.GetComponent<Button>().onClick.AddListener(delegate {
			CodeBtnClick (CodeBtn, NameInput);
		});
        RegisterBtn.GetComponent<Button>().onClick.AddListener(delegate {
			RegisterBtnClick ();
		});
		Reg_CodeBtn.GetComponent<Button>().onClick.AddListener(delegate {
			CodeBtnClick (Reg_CodeBtn.gameObject, PhoneInput);
		});
        // Switching panels copies the typed values across, so the phone and code fields carry over
        // between login and registration in both directions.
        RegisterOpenBtn.GetComponent<Button>().onClick.AddListener(delegate {
            LoginPanl.SetActive(false);
            RegissterPanl.SetActive(true);
            PhoneInput.text = NameInput.text;
            CodeInput.text = PasswordInput.text;
        });
        BackBtn.GetComponent<Button>().onClick.AddListener(delegate {
            LoginPanl.SetActive(true);
            RegissterPanl.SetActive(false);
            NameInput.text = PhoneInput.text;
            PasswordInput.text = CodeInput.text;
        });

        // The callback for this check decides whether the auto-login flag set in Start is acted
        // on, and it is also where the login button's Button component is enabled.
        UnitySingleton<CheckVesionRequest>.Instance.Request(GlobalDataHandle.GetDevtype(), GlobalDataHandle.GetChannel(), GlobalDataHandle.GetVesion(), CheckVesionRequestCallBack);

		if (Application.platform == RuntimePlatform.Android) {
			// Removed again in OnDestroy under the same platform check, so the singleton stops
			// calling into this controller once it is destroyed.
			AndroidReturnEvent.Instance.DoubleClickEvent += AndroidDoubleClick;
		}

        LoginPanl.SetActive(true);
        RegissterPanl.SetActive(false);
        if (GlobalDataHandle.Outline)
        {
            ToastMessage.ShowMessage("账号在其他设备登录", "Canvas",2000);
        }
	}
	private void AndroidDoubleClick(){
		Application.Quit();
	}
	void OnDestroy(){
		if (Application.platform == RuntimePlatform.Android) {
			AndroidReturnEvent.Instance.DoubleClickEvent -= AndroidDoubleClick;
		}
	}
	void Start () {
		// Stored credentials are skipped when GlobalDataHandle.Outline is set, which leaves
		// autoLogin false, so a user shown the other-device notice must log in by hand.
		if (!GlobalDataHandle.Outline) {
			OnlineCheck.Instance.Init ();
			userInfo = GlobalDataHandle.getUserPreferenceUtil.GetUserInfo ();
			// Any non-null username fills the name field, but only a non-empty one turns on
			// auto-login.
			if (userInfo.username != null) {
				NameInput.text = userInfo.username;
				if (userInfo.username.Length > 0) {
					autoLogin = true;
				}
			}
		}
	}
	private void CodeBtnClick(GameObject btn, InputField input){
        Debug.Log("CodeBtnClick");
		string phone = input.text;
            // Only the length is checked, so a 10-digit entry is refused here while any
            // 11-character text goes on to the request.
            if (phone.Length != 11)
            {
                ToastMessage.ShowMessage("请输入正确的手机号码", "Canvas",2000);
                return;
            }
            if (UnitySingleton<VerifyRequest>.Instance.Request(phone, null))
            {
                // The countdown starts only when the verify request reports it was sent. The counter
                // is shared by both code buttons, so a new countdown ends the one running.
                StopCodeTime();
                codeTimeCount = 0;
                StartCoroutine(CodeTime(btn));
            }
        
    }
	private void UpdateBtnClick(GameObject go){
		Application.OpenURL (openUrl);
	}
	private void CloseBtnClick(GameObject go){
		CheckVesionPanl.SetActive (false);
		// Closing the update dialog resumes the auto-login that CheckVesionRequestCallBack held
		// back; with a forced update the close button is hidden, so this path is not reached.
		if (autoLogin) {
			UserLogin (LoginBtn.gameObject);
		}
	}
	private void UserLogin(GameObject go){
		// Only LAN or carrier data reachability counts as online; any other value shows the
		// network toast and stops.
		if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
			Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork){

		}else{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas",2000);
			return;
		}
		if (NameInput.text.Length <= 0) {
			ToastMessage.ShowMessage("请输入正确的手机号码", "Canvas",2000);
			return;
		}
		// Auto-login sends the stored username and password rather than the fields, so an empty
		// password box is accepted only in that case.
		if (PasswordInput.text.Length <= 0 && !autoLogin) {
			ToastMessage.ShowMessage("请输入验证码", "Canvas",2000);
			return;
		}
		// The Button component stays off until RequestCallBack reports a failure; on success the
		// scene changes instead.
		LoginBtn.GetComponent<Button> ().enabled = false;
		ToastMessage.ShowMessage("正在登录中...", "Canvas",2000);
        Debug.Log (autoLogin);
		if (autoLogin) {
			UnitySingleton<AutoLoginRequest>.Instance.Request (userInfo.username, userInfo.password,RequestCallBack);
		} else {
			UnitySingleton<LoginRequest>.Instance.Request (NameInput.text, PasswordInput.text, RequestCallBack);
		}
	}
	private void RequestCallBack(JsonData jd){
		// Cleared first, so after any response, including a failed auto-login, the next attempt
		// takes the manual path and needs a code in the password field.
		autoLogin = false;
		if (jd != null) {
			// Only the string "200" in result counts as success; any other value or a null
			// response restores both buttons and ends the countdown so the user can retry.
			if (jd["result"].ToString () == "200") {
				Application.LoadLevel ("CourseChoiceScene");
			} else {
				StopCodeTime ();
				LoginBtn.GetComponent<Button> ().enabled = true;
				RegisterBtn.GetComponent<Button> ().enabled = true;
			}
		} else {
			StopCodeTime ();
			LoginBtn.GetComponent<Button> ().enabled = true;
			RegisterBtn.GetComponent<Button> ().enabled = true;
		}
	}
	private void CheckVesionRequestCallBack(JsonData jd){
		bool isOutDate = false;
		LoginBtn.GetComponent<Button> ().enabled = true;
		// If reading a field throws after the version field was found, isOutDate is already true,
		// so auto-login is not started and the dialog is the only way on.
		try{
		// A response with a version field means the build is outdated; without one, isOutDate
		// stays false and a pending auto-login starts at the end of this method.
		if (jd ["version"] != null) {
			isOutDate = true;
			CheckVesionPanl.SetActive (true);
			bool forceUpdate = (bool)jd ["force"];
			string showVesion = jd ["showVersion"].ToString ();
			openUrl = jd ["url"].ToString ();
			if (forceUpdate) {
				CloseBtn.SetActive (false);
			}
			ShowVesionText.text = showVesion;
			DescribeText.text = GlobalDataHandle.CurShowVersion;
			// UpdateBtnClick opens openUrl, which is filled just above from this response.
			UpdateBtn.GetComponent<Button> ().onClick.AddListener (delegate {
				UpdateBtnClick (UpdateBtn);
			});
			CloseBtn.GetComponent<Button> ().onClick.AddListener (delegate {
				CloseBtnClick (CloseBtn);
			});
		}
		} catch (System.Exception){
		}
		if (!isOutDate && autoLogin) {
			UserLogin (LoginBtn.gameObject);
		}
	}
	/// <summary>
	/// Counts down from 59 to 0 once per second, so the button stays locked for about 60 seconds.
	/// </summary>
	private IEnumerator CodeTime(GameObject btn){
		// The button needs children named Text and CodeTimeText; the label is swapped for the
		// countdown text while the button is not interactable.
		btn.GetComponent<Button>().interactable = false;
		btn.transform.Find ("Text").gameObject.SetActive (false);
		GameObject codeText = btn.transform.Find ("CodeTimeText").gameObject;
        codeText.gameObject.SetActive(true);
        // Each pass increments first and then waits, so from a reset count of 0 the label steps
        // down to 0s and the button unlocks one second after 0s shows.
        while (codeTimeCount < 60) {
			codeTimeCount++;
			codeText.GetComponent<Text> ().text = (60 - codeTimeCount) + "s";
			yield return new WaitForSeconds(1);
		}
		btn.transform.Find ("Text").gameObject.SetActive (true);
		codeText.SetActive(false);
		btn.GetComponent<Button>().interactable = true;
	}
	private void StopCodeTime(){
		StopAllCoroutines();   // the countdown is the only coroutine this controller starts
		// Both code buttons are restored whichever one was counting, because StopAllCoroutines
		// ends the countdown without telling which button it belonged to.
		CodeBtn.transform.Find ("Text").gameObject.SetActive (true);
		GameObject codeText = CodeBtn.transform.Find ("CodeTimeText").gameObject;
		codeText.SetActive(false);
		CodeBtn.GetComponent<Button>().interactable = true;

		Reg_CodeBtn.transform.Find ("Text").gameObject.SetActive (true);
		codeText = Reg_CodeBtn.transform.Find ("CodeTimeText").gameObject;
		codeText.SetActive(false);
		Reg_CodeBtn.interactable = true;
	}
	private void RegisterBtnClick(){
		if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
			Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork){

		}else{
			ToastMessage.ShowMessage("请检查网络连接", "Canvas",2000);
			return;
		}
		// Unlike CodeBtnClick, only a non-empty phone is required here, not 11 characters.
		if(PhoneInput.text.Length <= 0){
			ToastMessage.ShowMessage("请输入正确的手机号码", "Canvas",2000);
			return;
		}
		if(AuthCodeInput.text.Length <= 0){
			ToastMessage.ShowMessage("请输入授权码", "Canvas",2000);
			return;
		}
		if(CodeInput.text.Length <= 0){
			ToastMessage.ShowMessage("请输入验证码", "Canvas",2000);
			return;
		}
		RegisterBtn.GetComponent<Button> ().enabled = false;
		ToastMessage.ShowMessage("正在注册中...", "Canvas",2000);
        Debug.Log (autoLogin);
        // Shares RequestCallBack with login, so a successful registration also goes straight to
        // CourseChoiceScene and a failure re-enables RegisterBtn.
        UnitySingleton<RegisterRequest>.Instance.Request (PhoneInput.text, AuthCodeInput.text,CodeInput.text,RequestCallBack);
	}
}

public struct CLEF_ST
{
    public int num;
    public string sign;
    public int line;
}

/// <summary>
/// Each member has an explicit value, fixing the integers at 0, 1 and 2.
/// </summary>
public enum PRATICE_TYPE
{
    NORMAL = 0,     //普通练习
    HOMEWORK = 1,   //课后作业
    INTERACTION = 2,//课堂互动
}
