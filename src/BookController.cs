/*
 * Lays out one clickable cell per book inside Content, highlights the stored selection, and on a
 * click stores the book and loads the course choice scene; the close button hides this panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookController : MonoBehaviour {

	public GameObject CloseBtn;
	public GameObject Content;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void Awake()
	{
		CloseBtn.GetComponent<Button> ().onClick.AddListener (() => {
			ClosePanle(CloseBtn);
		});
		InitBookCell ();
	}

	void InitBookCell()
	{
		//测试数据
		int selectBook = GlobalDataHandle.SelectedBook;
		// Book count is fixed at 2, so only the bookCount == 2 layout is used.
		int bookCount = 2;

		float cellWidth = 310;
		float contentWidth = cellWidth*bookCount;
		float startX = cellWidth / 2;

		// The start x depends on the count; with 4 no branch matches and cellWidth/2 (155) stays,
		// and only counts above 4 widen Content to cellWidth*count.
		if (bookCount == 1) {
			startX = 250;
		} 
		else if(bookCount == 2)
		{
			startX = 0;
		}
		else if (bookCount == 3) {
			startX = cellWidth;
		}
		else if(bookCount >4)
		{
			startX = cellWidth/2.0f;
			Rect rect = Content.GetComponent<RectTransform>().rect;
			Content.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth,rect.height);
		}
		for (int i = 1; i <= bookCount; i++) {
			GameObject itemObj = Resources.Load("Prefab/MainScene/BookCell")as GameObject;
			itemObj = Instantiate(itemObj);
			itemObj.transform.SetParent(Content.transform);
			itemObj.transform.localScale = new Vector3(1,1,1);
			// Cells sit 1.5 cell widths apart: with startX 0 the two cells land at x = 0 and x =
			// 465.
			itemObj.transform.localPosition = new Vector3(startX+(i-1)*(cellWidth*1.5f),0,0);
			InitItem(itemObj,i,selectBook);
		}
	}

	/// <summary>
	/// Each click handler captures its own 1-based index; only the cell matching curSelect gets a
	/// selected button and white text.
	/// </summary>
	void InitItem(GameObject item,int index,int curSelect)
	{
		GameObject imaegObj = item.transform.Find ("Button").gameObject;
		imaegObj.GetComponent<Button> ().onClick.AddListener (() => {
			BookClick(index);
		});
		GameObject textObj = item.transform.Find ("Text").gameObject;
		textObj.GetComponent<Text> ().text = getBookName (index);

		if (curSelect == index) {
			//如果是当前选择的就特殊处理
			imaegObj.GetComponent<Button>().Select();
			textObj.GetComponent<Text>().color = Color.white; 
		}
	}

	/// <summary>
	/// Indexes outside 1–4 yield an empty label.
	/// </summary>
	string getBookName(int index)
	{
		string str = string.Empty;
		switch(index)
		{
		case 1:
			str = "第一册";
			break;
		case 2:
			str = "第二册";
			break;
		case 3:
			str = "第三册";
			break;
		case 4:
			str = "第四册";
			break;
		}
		return str;
	}

	void ClosePanle(GameObject button)
	{
		this.gameObject.SetActive (false);
	}

	/// <summary>
	/// Also resets the course to 1 and sets ScrollBgController.initPos to false before the scene
	/// switch.
	/// </summary>
	void BookClick(int index)
	{
		GlobalDataHandle.SelectedBook = index;
		GlobalDataHandle.SelectedCourse = 1;
		ScrollBgController.initPos = false;
		Application.LoadLevel ("CourseChoiceScene");
	}
}
