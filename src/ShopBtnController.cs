using UnityEngine;
using UnityEngine.UI;

public class ShopBtnController : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
    }

    /// <summary>
    /// The click handler has an empty body, so pressing the button has no effect.
    /// </summary>
    private void btnClick(GameObject button)
    {

    }
}
