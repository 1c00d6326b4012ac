/*
 * Loads the sign scene directly when clicked, unless it is already loaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SignBtnController : MonoBehaviour {

    public string scencName = "SignScene";

	void Start () {
        
    }
	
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
            // Records the course list position so that CourseController restores it when the list
            // scene loads again.
            UnitySingleton<CourseController>.Instance.RecordPos();
            SceneManager.LoadScene(scencName);
        }
    }
}
