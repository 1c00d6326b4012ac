/*
 * Registers a click handler on this object's Button; the handler's body is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogBtnController : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
    }

    private void btnClick(GameObject button)
    {

    }
}
