/*
 * Four serializable limb chains numbered 0 to 3, with arms before legs.
 */
using System;

namespace RootMotion.FinalIK
{
	[Serializable]
	public enum FullBodyBipedChain
	{
		LeftArm = 0,
		RightArm = 1,
		LeftLeg = 2,
		RightLeg = 3
	}
}
