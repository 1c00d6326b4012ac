using UnityEngine;
using UnityEngine.UI;

public class TaskBtnController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        // Registers the click, but btnClick is empty, so clicks have no effect.
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
    }

    private void btnClick(GameObject button)
    {

    }
}
