// Stand-in for the engine's physics components (UnityEngine: Rigidbody, Rigidbody2D, Collider, BoxCollider,
// Collider2D, BoxCollider2D). Plain holders: there is no physics here, except that the loop (CoreLoop.cs) checks
// enabled BoxCollider2D overlaps each step and sends OnTriggerEnter2D / OnTriggerExit2D.
namespace UnityEngine {
	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public bool isKinematic, useGravity = true;
		public float mass = 1f;
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity, gravityScale = 1f;
		public bool isKinematic;
	}

	public class Collider : Behaviour {
		public bool isTrigger;
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
	}
}
