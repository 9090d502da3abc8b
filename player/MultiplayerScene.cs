// Multiplayer's parts: the menu's rooms and matching screens, the connection (kept across scenes), the car picture
// camera; the game scene's prefabs: the seeded traffic and the finish line.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void RegisterMultiplayerPrefabs() {
		// A room of the list: its Button runs RoomClicked; labels, images and the level textures are blank.
		Player.RegisterPrefab("Multiplayer/Room", () => Make("Room", null, typeof(Room), typeof(Button)));
		Player.RegisterPrefab("General/MultiPlayerTrafficController", MultiplayerTraffic);
		Player.RegisterPrefab("General/FinishLine", () => Make("FinishLine", null, typeof(MeshRenderer)));
	}

	static void Rooms(Transform canvas) {
		MultiPlayerRoomsController rooms = Make("MultiPlayerRoomsController", canvas, typeof(MultiPlayerRoomsController)).GetComponent<MultiPlayerRoomsController>();
		rooms.Container = Make("Container", rooms.transform);
		rooms.Container.SetActive(false);
		rooms.RoomsContainer = Make("RoomsContainer", rooms.Container.transform);
		rooms.RoomPrefab = Resources.Load<GameObject>("Multiplayer/Room");

		MultiPlayerMatchingController matching = Make("MultiPlayerMatchingController", canvas, typeof(MultiPlayerMatchingController)).GetComponent<MultiPlayerMatchingController>();
		matching.Container = Make("Container", matching.transform);
		matching.Container.SetActive(false);
		matching.OpponentTypeGO = Make("OpponentTypeGO", matching.Container.transform);
		matching.SearchingGO = Make("SearchingGO", matching.Container.transform);
		matching.OpponentGO = Make("OpponentGO", matching.Container.transform);
		matching.SearchingGO.SetActive(false);
		matching.OpponentGO.SetActive(false);

		// Its own root: Awake keeps the first one across scenes and destroys the object of any later copy.
		Make("MultiplayerConnection", null, typeof(MultiplayerConnection));

		MultiPlayerRenderCamera render = Make("MultiPlayerRenderCamera", null, typeof(MultiPlayerRenderCamera)).GetComponent<MultiPlayerRenderCamera>();
		render.camOrtho = Make("camOrtho", render.transform, typeof(Camera)).GetComponent<Camera>();
		render.camTop = Make("camTop", render.transform, typeof(Camera)).GetComponent<Camera>();
		render.carPosTransform = Make("carPos", render.transform).transform;
	}

	/// <summary>The multiplayer traffic (off until the race starts it): 12 AI cars laid out from the game's seed.</summary>
	static GameObject MultiplayerTraffic() {
		GameObject traffic = Make("MultiPlayerTrafficController", null, typeof(MultiPlayerTrafficController));
		MultiPlayerTrafficController controller = traffic.GetComponent<MultiPlayerTrafficController>();
		controller.enabled = false;
		controller.aiControllers = Enumerable.Range(0, 12).Select(i => {
			AIController ai = Make("ai" + i, traffic.transform, typeof(AIController), typeof(MeshRenderer)).GetComponent<AIController>();
			ai.aiTransform = ai.transform;
			return ai;
		}).ToList();
		return traffic;
	}
}
