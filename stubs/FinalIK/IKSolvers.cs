// Stand-in for the RootMotion.FinalIK solvers that BipedIK holds (spine, limbs, look-at): plain
// holders of a target and weights.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	[Serializable]
	public class IKSolver
	{
		public Transform target;
		public float IKPositionWeight;

		public void SetIKPositionWeight(float weight) {
			IKPositionWeight = Mathf.Clamp(weight, 0f, 1f);
		}
	}

	[Serializable]
	public class IKSolverSpine : IKSolver
	{
		public float tolerance;
		public bool useRotationLimits;
	}

	[Serializable]
	public class IKSolverLimb : IKSolver
	{
		/// <summary>
		/// This stub lists only Target and Arm; Final IK's BendModifier also has Animation, Parent
		/// and Goal.
		/// </summary>
		public enum BendModifier
		{
			Target,
			Arm
		}

		public float IKRotationWeight;
		public BendModifier bendModifier;
		public float bendModifierWeight;

		public void SetIKRotationWeight(float weight) {
			IKRotationWeight = Mathf.Clamp(weight, 0f, 1f);
		}
	}

	[Serializable]
	public class IKSolverLookAt : IKSolver
	{
		public float bodyWeight;
		public float headWeight;
		public float eyesWeight;
	}
}
