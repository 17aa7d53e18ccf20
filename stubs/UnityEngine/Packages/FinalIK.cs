// Stand-in for the Final IK package: components and solvers keep their settings; no IK is solved.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public enum FullBodyBipedEffector
	{
		Body = 0,
		LeftHand = 5,
		RightHand = 6,
		LeftFoot = 7,
		RightFoot = 8,
	}

	public enum FullBodyBipedChain
	{
		LeftArm = 0,
		RightArm = 1,
	}

	public class IKSolver
	{
		public class Bone
		{
			public Transform transform;

			public float weight = 1f;
		}

		// The component whose solver this is (a copy made by Instantiate still points at the original's).
		internal MonoBehaviour owner;

		public Vector3 IKPosition;

		public float IKPositionWeight = 1f;

		// Where Final IK would solve; only the bookkeeping of a solve is done.
		public virtual void Update()
		{
		}
	}

	public class IKSolverAim : IKSolver
	{
		public Bone[] bones = new Bone[0];

		internal IKSolverAim Copy()
		{
			IKSolverAim copy = (IKSolverAim)this.MemberwiseClone();
			copy.bones = Array.ConvertAll(this.bones, b => new Bone { transform = b.transform, weight = b.weight });
			return copy;
		}
	}

	public class IKEffector
	{
		public Transform bone;

		// Where the effector is: its bone's place at the last solve.
		public Vector3 position;

		// Added to the effector's target for one solve: a solve sets it back to zero.
		public Vector3 positionOffset;
	}

	public class IKConstraintBend
	{
		public float weight;

		public Vector3 direction = Vector3.right;
	}

	public class FBIKChain
	{
		public float pull = 1f;

		public float reach = 0.1f;

		public IKConstraintBend bendConstraint = new IKConstraintBend();
	}

	public class IKMappingLimb
	{
		public float maintainRotationWeight;
	}

	public class IKSolverFullBodyBiped : IKSolver
	{
		private IKEffector[] effectors = new IKEffector[9];

		private FBIKChain[] chain = new FBIKChain[2];

		private IKMappingLimb[] limbMappings = new IKMappingLimb[2];

		public IKSolverFullBodyBiped()
		{
			for (int i = 0; i < this.effectors.Length; i++)
			{
				this.effectors[i] = new IKEffector();
			}
			for (int i = 0; i < this.chain.Length; i++)
			{
				this.chain[i] = new FBIKChain();
				this.limbMappings[i] = new IKMappingLimb();
			}
		}

		public IKEffector GetEffector(FullBodyBipedEffector effector)
		{
			return this.effectors[(int)effector];
		}

		public FBIKChain GetChain(FullBodyBipedChain chain)
		{
			return this.chain[(int)chain];
		}

		public IKMappingLimb GetLimbMapping(FullBodyBipedChain chain)
		{
			return this.limbMappings[(int)chain];
		}

		public override void Update()
		{
			foreach (IKEffector effector in this.effectors)
			{
				if (effector.bone != null)
				{
					effector.position = effector.bone.position;
				}
				effector.positionOffset = Vector3.zero;
			}
		}

		internal IKSolverFullBodyBiped Copy()
		{
			IKSolverFullBodyBiped copy = (IKSolverFullBodyBiped)this.MemberwiseClone();
			copy.effectors = Array.ConvertAll(this.effectors, e => new IKEffector { bone = e.bone, position = e.position, positionOffset = e.positionOffset });
			copy.chain = Array.ConvertAll(this.chain, c => new FBIKChain
			{
				pull = c.pull,
				reach = c.reach,
				bendConstraint = new IKConstraintBend { weight = c.bendConstraint.weight, direction = c.bendConstraint.direction },
			});
			copy.limbMappings = Array.ConvertAll(this.limbMappings, m => new IKMappingLimb { maintainRotationWeight = m.maintainRotationWeight });
			return copy;
		}
	}

	// The solver belongs to one component: a copy made by Instantiate gets its own on first use.
	public class FullBodyBipedIK : MonoBehaviour
	{
		private IKSolverFullBodyBiped m_Solver = new IKSolverFullBodyBiped();

		public IKSolverFullBodyBiped solver
		{
			get
			{
				if (this.m_Solver.owner != this)
				{
					this.m_Solver = this.m_Solver.owner == null ? this.m_Solver : this.m_Solver.Copy();
					this.m_Solver.owner = this;
				}
				return this.m_Solver;
			}
		}
	}

	public class AimIK : MonoBehaviour
	{
		private IKSolverAim m_Solver = new IKSolverAim();

		public IKSolverAim solver
		{
			get
			{
				if (this.m_Solver.owner != this)
				{
					this.m_Solver = this.m_Solver.owner == null ? this.m_Solver : this.m_Solver.Copy();
					this.m_Solver.owner = this;
				}
				return this.m_Solver;
			}
		}
	}

	public class RotationLimit : MonoBehaviour
	{
		public Quaternion defaultLocalRotation = Quaternion.identity;

		public void SetDefaultLocalRotation()
		{
			this.defaultLocalRotation = this.transform.localRotation;
		}

		public void SetDefaultLocalRotation(Quaternion localRotation)
		{
			this.defaultLocalRotation = localRotation;
		}
	}
}
