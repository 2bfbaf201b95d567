/*
 * Every frame, and also in the editor because of ExecuteInEditMode, shows exactly one of two child
 * roots depending on which side of this object faces the view camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BookPaperStateListener : MonoBehaviour
{

    public GameObject negativeRoot;
    public GameObject positiveRoot;

    public Camera viewCamera;

    private void Awake()
    {
        // Falls back to the main camera when none is assigned; if there is still none, Update does
        // nothing.
        if (viewCamera == null)
            viewCamera = Camera.main;
    }

    void Update()
    {
        if (viewCamera == null || negativeRoot == null || positiveRoot == null)
            return;

        var cameraPosition = viewCamera.transform.position;
        // This is the vector from the camera to the object, so a dot product with forward of zero
        // or less means forward points back at the camera, edge-on included.
        var direction = transform.position - cameraPosition;

        // 正面朝向相机
        if (Vector3.Dot(transform.forward, direction) <= 0)
        {
            // 显示negativeRoot,隐藏positiveRoot
            negativeRoot.SetActive(true);
            positiveRoot.SetActive(false);
        }
        else
        {
            // 显示positiveRoot,隐藏negativeRoot
            negativeRoot.SetActive(false);
            positiveRoot.SetActive(true);
        }
    }
}
