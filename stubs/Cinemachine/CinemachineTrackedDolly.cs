// Stand-in for Cinemachine.CinemachineTrackedDolly: the body stage that runs the camera along a path. There is
// no path asset here, so it keeps the camera where the virtual camera stands.
namespace Cinemachine
{
    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public float m_PathPosition;

        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }

        public override void MutateCameraState(ref CameraState curState, float deltaTime) { }
    }
}
