// Stand-in for RootMotion.FinalIK.BipedIK, the inverse-kinematics component that bends a rider's
// spine, hands, feet and head towards targets. Here a plain holder of the solvers' targets and
// weights; no bones are moved.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class BipedIK : MonoBehaviour
	{
		public BipedIKSolvers solvers = new BipedIKSolvers();
	}

	[Serializable]
	public class BipedIKSolvers
	{
		public IKSolverSpine spine = new IKSolverSpine();
		public IKSolverLimb leftHand = new IKSolverLimb();
		public IKSolverLimb rightHand = new IKSolverLimb();
		public IKSolverLimb leftFoot = new IKSolverLimb();
		public IKSolverLimb rightFoot = new IKSolverLimb();
		public IKSolverLookAt lookAt = new IKSolverLookAt();
	}
}
