/*
 * Handles logging out. The icon button opens a confirmation panel, and either close button hides
 * it. Confirming blanks the saved user info, resets global data, marks the user offline and loads
 * the login scene through the loading screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoginOutController : MonoBehaviour {

    //icon按钮
    public GameObject LoginOutTipPanl;
    public Button TipCloseBtn;

    //弹出退出
    public Button CloseBtn;
    public Button LoginOutBtn;

    void Start()
    {
	
	}
	
	void Update()
    {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
        TipCloseBtn.onClick.AddListener(() => { TipCloseClick(); });
        CloseBtn.onClick.AddListener(() => { TipCloseClick(); });
        LoginOutBtn.onClick.AddListener(() => { LoginOut(); });
    }

    private void btnClick(GameObject button)
    {
        LoginOutTipPanl.SetActive(true);
    }

    private void TipCloseClick()
    {
        LoginOutTipPanl.SetActive(false);
    }

    private void LoginOut()
    { 
        GlobalDataHandle.getUserPreferenceUtil.SetUserInfo(string.Empty, string.Empty);
        GlobalDataHandle.LoginOutReSetData();
        GlobalDataHandle.Online = false;
        LoadManager.LoadLoadingScene("LoginScene");
    }
}
