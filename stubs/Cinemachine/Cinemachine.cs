// Stand-in for the Cinemachine camera package (Cinemachine): virtual cameras and dolly paths hold
// what is set on them; no camera is driven. A smooth path's length is that of its waypoint polyline.
using System;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform LookAt { get; set; }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        /// <summary>The pipeline stage of that type on this camera's object, added when missing.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase, new()
        {
            var c = GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }
    }

    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public abstract float PathLength { get; }
    }

    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public float roll;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = Array.Empty<Waypoint>();

        /// <summary>Sum of the straight segments between the waypoints (in this path's local space).</summary>
        public override float PathLength
        {
            get
            {
                float length = 0;
                for (int i = 1; i < m_Waypoints.Length; i++)
                    length += (m_Waypoints[i].position - m_Waypoints[i - 1].position).magnitude;
                if (m_Looped && m_Waypoints.Length > 1)
                    length += (m_Waypoints[0].position - m_Waypoints[m_Waypoints.Length - 1].position).magnitude;
                return length;
            }
        }
    }

    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public CinemachinePathBase m_Path;
        public float m_PathPosition;
    }
}
