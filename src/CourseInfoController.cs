/*
 * Singleton for the course detail screen. In Awake it loads the selected course from
 * ConfigDataHandle using GlobalDataHandle's book and course, then shows the title and score names
 * and wires the close and practice buttons. Close returns to the course choice scene, and so does
 * a single Android back press. Practice opens the normal practice scene through the loading
 * screen. The difficulty path turns the active toggle's numeric suffix into the selected
 * difficulty id. Methods that read the data reload it whenever _courseData is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CourseInfoController : UnitySingleton<CourseInfoController>
{
    public GameObject TitleText;

    //音乐实践按钮
    public GameObject musicPracticeBtn;

    //关闭
    public GameObject closeBtn;

    //开始演奏
    public GameObject PracticeBtn;

    public GameObject PracticePanl;

    public Text BookText;
    public List<GameObject> ScorePanlList = new List<GameObject>();

    private CourseData _courseData;
    
	// Use this for initialization
	void Start () {
        
        BookText.text = getBookName(GlobalDataHandle.SelectedBook);
    }

    /// <summary>
    /// Same mapping as the course list: books 1 to 4 get a title, anything else an empty string.
    /// </summary>
    private string getBookName(int index)
    {
        string titleName = string.Empty;
        switch (index)
        {
            case 1:
                titleName = "第一册";
                break;
            case 2:
                titleName = "第二册";
                break;
            case 3:
                titleName = "第三册";
                break;
            case 4:
                titleName = "第四册";
                break;
        }
        return titleName;
    }

    
	// Update is called once per frame
	void Update () {
	}

    void Awake()
    {
        
        this.LoadData();

        // Awake expects LoadData to find the course, since the title is read from it directly.
        TitleText.GetComponent<Text>().text = _courseData.getcourseTitle();
        closeBtn.GetComponent<Button>().onClick.AddListener(() => { CloseBtnClick(closeBtn); });
        PracticeBtn.GetComponent<Button>().onClick.AddListener(() => { EnterMusicPractice(PracticeBtn); });

        showPractice();

        if(Application.platform==RuntimePlatform.Android)
            AndroidReturnEvent.Instance.SingleClickEvent += AndroidSingleClick;
    }

    private bool AndroidSingleClick()
    {
        CloseBtnClick(closeBtn);
        return true;
    }

    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
            AndroidReturnEvent.Instance.SingleClickEvent -= AndroidSingleClick;
    }

    void LoadData()
    {
        int index = GlobalDataHandle.SelectedCourse;
        _courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, index);
    }

    public MusicTheoryItem getMusicTheoryItem(int index)
    {
        if (_courseData == null)
        {
            this.LoadData();
        }

        return _courseData.getMusicTheoryItem(index);
    }

    private void MusicPracticeBtnClick(GameObject go)
    {
        showPractice();
    }

    private void CloseBtnClick(GameObject go)
    {
        //显示目录
        Application.LoadLevel("CourseChoiceScene");
    }
    
    private void EnterDifficultyPractice(GameObject go)
    {
        // Uses the first ToggleGroup found in the scene. Each active toggle's name, minus
        // "tgDifficult", must parse as an int, so tgDifficult3 selects id 3; any other name makes
        // int.Parse throw.
        ToggleGroup group = FindObjectOfType<ToggleGroup>();
        IEnumerable<Toggle> toggles = group.ActiveToggles();
        foreach (Toggle t in toggles)
        {
            if (t.isOn)
            {
                string name = t.name;
                name = name.Replace("tgDifficult", string.Empty);
                GlobalDataHandle.SelectedDiffcultID = int.Parse(name);
                LoadManager.LoadLoadingScene("DificultPratice");
            }
        }
        
        
    }
    

    //进入普通指法练习
    private void EnterMusicPractice(GameObject go)
    {
        if (_courseData == null)
        {
            this.LoadData();
        }

        LoadManager.LoadLoadingScene("NormalPratice");
    }

    private void showPractice()
    {
        if (_courseData == null)
        {
            this.LoadData();
        }

        // Panels pair with scores by index. With 3 panels and 2 scores, panels 0 and 1 show titles
        // and panel 2 is hidden. Scores beyond the panel count are not shown.
        for (int i = 0; i < this.ScorePanlList.Count; i++)
        {
            GameObject item = ScorePanlList[i];
            if (i < _courseData.musicInfo.Count)
            {
                item.SetActive(true);
                // Each score panel needs a child named txtScoreTitle.
                GameObject scorename = item.transform.Find("txtScoreTitle").gameObject;
                scorename.GetComponent<Text>().text = _courseData.musicInfo[i].name;
            }
            else
            {
                item.SetActive(false);
            }
        }
    }

}
