// Stand-in for Unity's UnityEngine.RectTransformUtility: the screen-to-rect maths only.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// As in Unity: casts the screen point (through cam, or straight along +z when cam is null, as
        /// for an overlay canvas) onto the rect's plane and gives the hit point in the rect's local
        /// space, where the pivot is the origin. False (and zero) when the ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray;
            if (cam != null)
                ray = cam.ScreenPointToRay(screenPoint);
            else
                ray = new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);

            Vector3 normal = rect.rotation * Vector3.back;
            Plane plane = new Plane(normal, -Vector3.Dot(normal, rect.position));
            float enter;
            if (!plane.Raycast(ray, out enter))
                return false;

            Vector3 hit = ray.origin + ray.direction * enter;
            localPoint = rect.InverseTransformPoint(hit);
            return true;
        }
    }
}
