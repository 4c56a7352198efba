// Stand-in for the Cinemachine plug-in: a virtual camera keeps its lens, follow and look-at targets,
// and its transposer keeps the follow offset and binding mode. It drives no camera.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane, Dutch;
    }

    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public enum BindingMode { LockToTargetOnAssign, LockToTargetWithWorldUp, LockToTargetNoRoll, LockToTarget, WorldSpace, SimpleFollowWithWorldUp }
        public BindingMode m_BindingMode;
        public Vector3 m_FollowOffset;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60, NearClipPlane = 0.3f, FarClipPlane = 20 };
        public Transform m_Follow, m_LookAt;
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }
}
