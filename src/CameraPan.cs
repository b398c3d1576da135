using UnityEngine;

/// <summary>
/// Edge-of-screen panning and scroll-wheel zoom for the server only, plus smooth moves to a point
/// given by "FocusCamera".
/// </summary>
public class CameraPan : MonoBehaviour {

    public bool EnablePanning;
    public float MoveSpeed = 0.5f; //unit per seconds
    public int InnerBoarder = 30;
    public int OuterBoarder = 50;
    public float Speed = 2.0f;
    public float ZoomSpeed = 0.5f;
    Vector3 TargetPos;
    // Use this for initialization
    void Start () {
        Core.SubscribeEvent("FocusCamera", FocusCamera);
        TargetPos = this.transform.position;
        EnablePanning = Singleton<HRDNetManager>.Instance.NetType == HRDNetType.Server;
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("FocusCamera", FocusCamera);
    }
    /// <summary>
    /// Moves the camera back along its view direction so the given point lands at screen center
    /// while height is kept.
    /// </summary>
    void FocusCamera(object sender, params object[] args)
    {
        if (args[0] is Vector3)
        {
            Vector3 pos = (Vector3)args[0];
            Vector3 facing = transform.forward;
            facing.Normalize();
            Plane targetPlane = new Plane(Vector3.up, -pos.y); // Get the plane representing the new Y position
            Ray pointedPosition = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)); // Raycast from the dead center of the screen towards where the camera is facing

            float point = 0.0f;
            // If the ray misses the plane, point stays 0 and the target is the point itself at
            // camera height.
            targetPlane.Raycast(pointedPosition, out point);

            Vector3 dest = pos + (-facing * point);
            dest.y = this.transform.position.y; // Keep the camera height.
            TargetPos = dest;
        }
    }
	// Update is called once per frame
	void Update () {
        Vector3 cameraPos = this.transform.position;
        Vector2 mouse = (Vector2)Input.mousePosition;
        Vector3 moveVector = Vector3.zero;

        if (EnablePanning)
        {
            // Check out of boundary mouse position, we should not zoom because it will keep moving
            if (mouse.x < -InnerBoarder || mouse.y < -InnerBoarder || mouse.x > Screen.width + OuterBoarder || mouse.y > Screen.height + OuterBoarder)
                return;

            // Each edge triggers inside the InnerBoarder margin.
            if (mouse.x < InnerBoarder)
                moveVector = Vector3.right * -MoveSpeed;
            else if (mouse.x >= Screen.width - InnerBoarder)
                moveVector = Vector3.right * MoveSpeed;

            if (mouse.y < InnerBoarder)
                moveVector += Vector3.forward * -MoveSpeed;
            else if (mouse.y >= Screen.height - InnerBoarder)
                moveVector += Vector3.forward * MoveSpeed;

            // Converted to world space and flattened so pans stay level whatever the camera pitch.
            moveVector = this.transform.TransformVector(moveVector);
            moveVector.y = 0;

            //Zoom
            Vector3 Zoom = Vector3.zero;
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if(scroll > 0.0f)
                Zoom = Vector3.forward * ZoomSpeed;
            if (scroll < 0.0f)
                Zoom = Vector3.forward * -ZoomSpeed;

            if(Zoom != Vector3.zero)
            {
                Zoom = this.transform.TransformVector(Zoom);
                moveVector += Zoom;
            }

            if (moveVector != Vector3.zero)
                TargetPos = cameraPos + moveVector;

        }

        if(TargetPos != cameraPos)
        {
            
            // Moves a fraction of the remaining distance each frame, so motion eases out; at Speed
            // 2 and 60 fps about 3% per frame.
            Vector3 updatePos = Vector3.Lerp(cameraPos, TargetPos, Speed * Time.deltaTime);
            this.transform.position = updatePos;
        }
	}
}
