/*
 * Turns this object every frame so it faces the same way as the main camera, with its up direction
 * taken from the camera's rotation and the chosen axis; Awake picks the camera and orients the
 * object once right away.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    public enum Axis { up, down, left, right, forward, back };
    private Camera referenceCamera;
    public bool reverseFace = false;
    public Axis axis = Axis.up;


    public Vector3 GetAxis(Axis refAxis)
    {
        switch (refAxis)
        {
            case Axis.down: return Vector3.down;
            case Axis.forward: return Vector3.forward;
            case Axis.back: return Vector3.back;
            case Axis.left: return Vector3.left;
            case Axis.right: return Vector3.right;
        }

        return Vector3.up;
    }
    // Use this for initialization
    void Awake()
    {
        if (referenceCamera == null)
            referenceCamera = Camera.main;

        Update();
    }

    // Update is called once per frame
    void Update()
    {
        // The look target lies one unit along the camera's view direction, so the object's forward
        // copies the camera's forward, or its reverse.
        Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.back : Vector3.forward);
        Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis(axis);
        transform.LookAt(targetPos, targetOrientation);
    }

}
