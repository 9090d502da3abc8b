// Stand-in for the engine's event classes (UnityEngine.Events: UnityEvent, UnityAction) and the UI event
// system types the game names (UnityEngine.EventSystems). Listeners are kept in a list and called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase {
		protected readonly List<Delegate> calls = new List<Delegate>();
		public void RemoveAllListeners() { calls.Clear(); }
	}

	[Serializable]
	// Invoke runs over a copy, so a listener may add or remove listeners while the event runs.
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction d in calls.ToArray()) d(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in calls.ToArray()) d(arg0); }
	}
}

namespace UnityEngine.EventSystems {
	/// <summary>Base of the UI components (Graphic, Selectable, effects, layout).</summary>
	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData {
		public Vector2 delta;
	}
}
