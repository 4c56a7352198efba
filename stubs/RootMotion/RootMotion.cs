// Stand-in for the RootMotion plug-ins (PuppetMaster's RootMotion.Dynamics and FinalIK's
// RootMotion.FinalIK): they keep what they are told and simulate no muscles or IK. PuppetMaster.Kill
// sets the state Dead and the pin weight 0.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        public enum State { Alive, Dead, Frozen }

        public struct StateSettings
        {
            public float killDuration;
            public static StateSettings Default => new StateSettings { killDuration = 1 };
        }

        public State state = State.Alive;
        public float pinWeight = 1, muscleSpring = 100, muscleDamper;

        public void Kill(StateSettings settings) { state = State.Dead; pinWeight = 0; }
    }

    public class BehaviourPuppet : MonoBehaviour
    {
        public enum State { Puppet, Unpinned, GetUp }
        public State state = State.Puppet;
        public void SetState(State newState) => state = newState;
    }

    public class PropTemplate : MonoBehaviour { }

    public class PropRoot : MonoBehaviour
    {
        public PropTemplate currentProp;
    }
}

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public float IKPositionWeight = 1;
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public IKSolver solver = new IKSolver();
    }

    public class VRIK : MonoBehaviour
    {
        public IKSolver solver = new IKSolver();
    }
}
