/*
 * Opens the rank scene through the loading screen when clicked, unless a scene with that name is
 * already loaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//排行榜加载
public class RankBtnController : MonoBehaviour {

    /// <summary>
    /// Public, so it can be set per button; it is also compared with the loaded scene name.
    /// </summary>
    public string scencName = "RankScene";
	// Use this for initialization
	void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
    }

    private void btnClick(GameObject button)
    {
        String sceneName = Application.loadedLevelName;
        if (sceneName != scencName)
        {
            LoadManager.LoadLoadingScene(scencName);
        }
    }
}
