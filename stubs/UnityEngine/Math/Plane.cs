// Stand-in for Unity's maths types: UnityEngine.Plane, the points p with Dot(normal, p) + distance = 0.
using System;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }

        // As in Unity: enter is the distance along the ray (negative when the plane is behind the
        // origin, 0 when the ray is parallel); true only when the ray hits in front of its origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Math.Abs(vdot) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
