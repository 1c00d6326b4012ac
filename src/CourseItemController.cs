/*
 * One button in the course list, identified by its courseIndex within the selected book. It
 * registers with CourseController in Awake. RefreshState shows the button only when the global
 * config names that course, sets its two-digit label and records the local version. A click asks
 * CourseUpdateRequest whether an update is needed: enable 0 opens the course info scene directly,
 * while any other value shows the update panel with OpenCourseInfoScene as its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class CourseItemController : MonoBehaviour {

    public int courseIndex;

    private CourseCell courseCell;

    public GameObject CourseUpdatePanl;

    void Start()
    {
    
    }

    void Update()
    {
    
    }

    void Awake()
    {
        UnitySingleton<CourseController>.Instance.AddCourseItemController(this);
        RefreshState();
    }

    public void RefreshState()
    {
        if (GlobalDataHandle.MyConfig != null)
        {
            string name = GlobalDataHandle.MyConfig.GetCourseName(GlobalDataHandle.SelectedBook, courseIndex);
            if (name.Length > 0)
            {
                gameObject.SetActive(true);

                // Cleared first because RefreshState runs again after every config response, which
                // would otherwise stack duplicate handlers.
                gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
                gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });

                GameObject itemTextGO = gameObject.transform.Find("Text").gameObject;
                // d2 pads to two digits, so course 7 shows as 07.
                itemTextGO.GetComponent<Text>().text = string.Format("{0:d2}", courseIndex);

                CourseData data1 = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, courseIndex);
                if (data1 != null)
                {
                    GlobalDataHandle.MyConfig.setVersion(GlobalDataHandle.SelectedBook, courseIndex, data1.version); //设置全局版本
                }
                // Cached for the click, which sends the cell's id and version.
                courseCell = GlobalDataHandle.MyConfig.GetCourseCell(GlobalDataHandle.SelectedBook, courseIndex);
            }
            else
            {
                Debug.Log("don't have courseData index = "+courseIndex);
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void btnClick(GameObject go)
    {
        UnitySingleton<CourseUpdateRequest>.Instance.Request(courseCell.id, courseCell.version, CourseUpdateCallBack);
    }

    public void OpenCourseInfoScene(bool success=true)
    {
        if (success)
        {
            // The list position is recorded so the list comes back at the same offset.
            UnitySingleton<CourseController>.Instance.RecordPos();
            GlobalDataHandle.SelectedCourse = courseIndex;
            SceneManager.LoadScene("CourseInfoScene");
        }
        else {
            ToastMessage.ShowMessage("下载失败，请重试!", "Canvas", 2000);
            CourseUpdatePanl.SetActive(false);
        }
    }

    private void CourseUpdateCallBack(JsonData data)
    { 
        try
        {
            //解析data弹出界面
            JsonData enable = data["enable"];
            Debug.Log(enable.ToString());
            // enable must be numeric text; a missing key or unparsable value falls into the catch,
            // which only logs.
            if (int.Parse(enable.ToString()) == 0)
            {//数据已经是最新的
                OpenCourseInfoScene();
            }
            else
            {
                CourseUpdatePanl.SetActive(true);
                UnitySingleton<CourseUpdateController>.Instance.ShowPanl(data, courseCell.version, OpenCourseInfoScene);

            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }
}
