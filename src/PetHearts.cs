/*
 * Heart effect that follows a pet's head on the UI layer. Load parents it, scales it by 50, takes
 * the main camera and the GameObject named "UI Camera", shows the second heart after 0.6 s and
 * destroys itself after 5 s. Each frame Update maps the head from the main camera's viewport into
 * the UI camera's world space.
 */
using UnityEngine;
using System.Collections;

public class PetHearts : MonoBehaviour
{
    private Transform headTransform;
    private bool _isReady;
    private Camera _worldCamera;
    private Camera _uiCamera;
    public GameObject heart2;

    public void Load(Transform hT, Transform parent)
    {
        Debug.Log("load hearts");
        if (hT == null)
        {
            Debug.LogError("hT is null");
            return;
        }
        headTransform = hT;
        transform.SetParent(parent);
        transform.localScale = Vector3.one*50f;
        _worldCamera = Camera.main;
        _isReady = true;

        GameObject uiCamera = GameObject.Find("UI Camera");

        if (uiCamera != null)
        {
            _uiCamera = uiCamera.GetComponent<Camera>();
            _isReady = true;
        }
        
        StartCoroutine(SetActiveHeart2());
        StartCoroutine(EndHearts());
    }

    private IEnumerator SetActiveHeart2()
    {
        yield return new WaitForSeconds(0.6f);
        heart2.SetActive(true);
    }
    
    private IEnumerator EndHearts()
    {
        yield return new WaitForSeconds(5f);
        Destroy(gameObject);
    }

    void Update()
    {
        if (headTransform == null)
        {
            Debug.LogError("headTransform is null");
            return;
        }
        if (!_isReady) return;
        
        Vector3 screenPoint = new Vector3(headTransform.position.x, headTransform.position.y, headTransform.position.z);
        Vector3 viewPoint = _worldCamera.WorldToViewportPoint(screenPoint);
        
        Vector3 UIPoint = _uiCamera.ViewportToWorldPoint(viewPoint);
        
        // Depth comes from the head's world z: a head at z 50 gives 2 − 0.5 = 1.5.
        UIPoint.z = (2f - screenPoint.z / 100f);
        
        transform.position = UIPoint;
    }
}
