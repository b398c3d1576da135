// Stand-in for Unity's Animator (a store of parameters; no animation), StateMachineBehaviour,
// NavMeshAgent (walks straight to its destination) and Camera (projection maths only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        /// <summary>The parameters the controller defines (set up by the host, as a designer would).</summary>
        public List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        /// <summary>The state machine behaviours on the controller's states.</summary>
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        Dictionary<string, object> values = new Dictionary<string, object>();
        public float speed = 1f;

        public AnimatorControllerParameter[] parameters { get { return parameterList.ToArray(); } }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            parameterList.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>
        /// string.GetHashCode can differ between runs of a .NET process, so these hashes are not
        /// stable across runs as Unity's are.
        /// </summary>
        public static int StringToHash(string name) { return name.GetHashCode(); }

        /// <summary>
        /// Any name is stored here, whether parameterList defines it or not; Unity sets only the
        /// parameters the controller defines.
        /// </summary>
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetInteger(string name, int value) { values[name] = value; }
        public int GetInteger(string name) { object v; return values.TryGetValue(name, out v) && v is int i ? i : 0; }

        /// <summary>Enters a state: its behaviours get OnStateEnter.</summary>
        public void Play(string stateName)
        {
            var info = new AnimatorStateInfo { fullPathHash = StringToHash(stateName) };
            // Every behaviour gets OnStateEnter at once, whatever state is named; Unity calls only
            // the entered state's behaviours, and during its next update.
            foreach (var b in behaviours.ToArray()) b.OnStateEnter(this, info, 0);
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                var go = GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault(g => g.GetComponent<Camera>() != null);
                return go != null ? go.GetComponent<Camera>() : null;
            }
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            var dir = new Vector3((position.x * 2f - 1f) * tan * aspect, (position.y * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour, IEngineTick
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool isStopped { get; set; }
        public Vector3 destination { get; set; }
        public Vector3 nextPosition { get; set; }
        public Vector3 velocity { get; set; }
        bool hasDestination;


        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            // This is always true here; Unity gives false when no path can be requested.
            return true;
        }



        void IEngineTick.EngineTick(float deltaTime)
        {
            var from = updatePosition ? transform.position : nextPosition;
            var to = new Vector3(destination.x, from.y, destination.z);
            var delta = to - from;
            float dist = delta.magnitude;
            if (!hasDestination || isStopped || dist <= Mathf.Max(stoppingDistance, 1e-4f)) { velocity = Vector3.zero; nextPosition = from; return; }
            float step = Mathf.Min(speed * deltaTime, dist);
            velocity = delta.normalized * speed;
            nextPosition = from + delta.normalized * step;
            if (updatePosition) transform.position = nextPosition;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(delta.normalized);
        }
    }
}
