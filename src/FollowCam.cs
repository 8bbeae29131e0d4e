using UnityEngine;

/// <summary>
/// Keeps the camera behind and above its target, looking at it.
/// </summary>
public class FollowCam : MonoBehaviour
{
    public Transform target;
    public float distance = 5.0f;
    public float height = 2.0f;

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }
        transform.position = target.position - target.forward * distance + Vector3.up * height;
        transform.LookAt(target.position);
    }
}
