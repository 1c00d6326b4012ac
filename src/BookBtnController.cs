/*
 * Clicking the Button on this object shows the assigned book panel; nothing in this class hides it
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

//音库按钮--触发库界面
public class BookBtnController : MonoBehaviour {
	public GameObject BookPanl;

	void Start()
	{
	
	}
	
	void Update()
	{
	
	}
	
	void Awake()
	{
		gameObject.GetComponent<Button>().onClick.AddListener(()=>{ btnClick(gameObject); } );
	}

	private void btnClick(GameObject button)
	{
		BookPanl.SetActive(true);
	}
	
}
