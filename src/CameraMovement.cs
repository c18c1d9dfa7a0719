using UnityEngine;

/// <summary>
/// Turns the default view toward the pointer, up to maxAngle degrees at the screen's edge.
/// </summary>
public class CameraMovement : MonoBehaviour
{
    public static CameraMovement instance;
    public bool isMoveable = true;
    public float maxAngle;

    Quaternion defaultRotation;

    void Awake()
    {
        instance = this;
        defaultRotation = transform.localRotation;
    }

    void Update()
    {
        if (!isMoveable) return;
        float x = Mathf.Clamp(Input.mousePosition.x / Screen.width * 2 - 1, -1, 1);
        float y = Mathf.Clamp(Input.mousePosition.y / Screen.height * 2 - 1, -1, 1);
        transform.localRotation = defaultRotation * Quaternion.Euler(-y * maxAngle, x * maxAngle, 0);
    }
}
