// Stand-in for the engine's physics components (UnityEngine: Rigidbody, Rigidbody2D, Collider, BoxCollider,
// Collider2D, BoxCollider2D). Plain holders: there is no physics here, except that the loop (CoreLoop.cs) checks
// enabled BoxCollider2D overlaps each step and sends OnTriggerEnter2D / OnTriggerExit2D.
namespace UnityEngine {
	public class Rigidbody : Component { }

	public class Rigidbody2D : Component {
		public bool isKinematic;
	}

	public class Collider : Behaviour { }

	public class BoxCollider : Collider { }

	public class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
	}
}
