/*
 * Spins the object continuously at SpeedRotation degrees per second around the chosen axis.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {

    public enum Axis { AxisX, AxisY, AxisZ }
    public bool IsLocal = false;
    public float SpeedRotation = 0.0f;
    public Axis UpAxis = Axis.AxisY;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        Vector3 upAxis = Vector3.up;

        // AxisY, and any unlisted value, keeps the up axis; a speed of 90 gives a quarter turn
        // each second.
        switch(UpAxis)
        {
            case Axis.AxisX:
                upAxis = Vector3.right;
                break;
            case Axis.AxisZ:
                upAxis = Vector3.forward;
                break;
        }
        transform.Rotate(upAxis, SpeedRotation * Time.deltaTime);
    }

}
