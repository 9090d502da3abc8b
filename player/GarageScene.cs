// The garage and the selection screens of the main menu (garage, garage camera, share, level select, mode select),
// and the garage's swatch prefabs.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	/// <summary>The swatches the garage's colour, tire and decal tabs are filled with (inspector prefab references).</summary>
	static void RegisterGaragePrefabs() {
		// Colour swatches carry an Image and decal swatches a RawImage; the tire tab reuses the
		// colour prefab below, so tire swatches are Image buttons too.
		Player.RegisterPrefab("Garage/CarColor", () => Swatch("CarColor", typeof(Image)));
		Player.RegisterPrefab("Garage/CarDecal", () => Swatch("CarDecal", typeof(RawImage)));
	}

	/// <summary>
	/// Each swatch is a Button plus the given graphic type on one object, with two markers as
	/// children.
	/// </summary>
	static GameObject Swatch(string name, Type graphic) {
		GameObject item = Make(name, null, typeof(Button), graphic);
		// The purchase marker starts inactive, while isselected stays active.
		Make("purchase", item.transform).SetActive(false);
		Make("isselected", item.transform, typeof(Image));
		return item;
	}

	/// <summary>The garage's 3D room; its camera comes first, as MenuController's Start may already move it.</summary>
	static Transform Showroom() {
		// The garage's root and its camera target sit in the 3D scene, outside any canvas; the
		// camera is a child of the root, beside the target it is given.
		Transform showroom = Make("Garage", null).transform;
		Transform target = Make("CameraTarget", showroom).transform;
		GameObject camera = Make("GarageCamera", showroom, typeof(Camera), typeof(GarageCameraController));
		// The MainCamera tag is what Unity's Camera.main looks for, so code using Camera.main in
		// the menu gets this camera.
		camera.tag = "MainCamera";
		camera.GetComponent<GarageCameraController>().target = target;
		return showroom;
	}

	static void Garage(Transform canvas, Transform showroom) {
		GarageController garage = Make("GarageController", canvas, typeof(GarageController)).GetComponent<GarageController>();
		// The car container lives in the showroom rather than under the canvas, so cars shown in
		// the garage sit in the 3D room while the tabs sit in the UI.
		garage.carContainer = Make("CarContainer", showroom).transform;
		// Colours and tires share one swatch prefab.
		garage.carColorPrefab = garage.carTirePrefab = Resources.Load<GameObject>("Garage/CarColor");
		garage.carDecalPrefab = Resources.Load<GameObject>("Garage/CarDecal");
		// The tabs are built inside this container, so every tab stays hidden until the container
		// itself is switched on.
		garage.containerGO = Make("garageContainer", garage.transform);
		garage.containerGO.SetActive(false);
		Tab(garage.colorsTab, garage.containerGO, "colors", false);
		Tab(garage.upgradesTab, garage.containerGO, "upgrades", false);
		// Only the decal and tire tabs scroll; their ScrollRects fill the drag scroll view fields,
		// and the null that the colour and upgrade tabs return is dropped.
		garage.decalDragScrollView = Tab(garage.decalsTab, garage.containerGO, "decals", true);
		garage.tireDragScrollView = Tab(garage.tiresTab, garage.containerGO, "tires", true);

		ShareController share = Make("ShareController", canvas, typeof(ShareController)).GetComponent<ShareController>();
		share.containerGO = Make("shareContainer", share.transform);
		share.containerGO.SetActive(false);

		LevelMenuController levelMenu = Make("LevelMenuController", canvas, typeof(LevelMenuController)).GetComponent<LevelMenuController>();
		levelMenu.containerGO = Make("levelContainer", levelMenu.transform);
		levelMenu.containerGO.SetActive(false);
		// One tile per entry of the inspector's level list, each named after its id; an empty list
		// leaves the level container with no children.
		foreach (LevelData level in levelMenu.levels) {
			level.containerGO = Make(level.id, levelMenu.containerGO.transform);
			Transform tile = level.containerGO.transform;
			// Lock, download and development markers start inactive; img and selectedBG stay
			// active.
			foreach (string name in new[] { "lockIcon", "downloadIcon", "development" }) Make(name, tile).SetActive(false);
			Make("downloadProgress", tile, typeof(Image)).SetActive(false);
			Make("downloadLabel", tile, typeof(Text)).SetActive(false);
			// The price label is a child of lockInfo, so it shows only when lockInfo is switched
			// on.
			GameObject lockInfo = Make("lockInfo", tile);
			lockInfo.SetActive(false);
			Make("price", lockInfo.transform, typeof(Text));
			Make("img", tile, typeof(RawImage));
			level.selectedBG = Make("selectedBG", tile, typeof(Image)).GetComponent<Image>();
		}

		ModeSelectController modeSelect = Make("ModeSelectController", canvas, typeof(ModeSelectController)).GetComponent<ModeSelectController>();
		modeSelect.containerGO = Make("modeContainer", modeSelect.transform);
		modeSelect.containerGO.SetActive(false);
		// Mode entries follow the same pattern: one object per inspector entry, named by id,
		// holding its selected background and high score label.
		foreach (GameModeData mode in modeSelect.gameModes) {
			mode.go = Make(mode.id, modeSelect.containerGO.transform);
			mode.selectedBG = Make("selectedBG", mode.go.transform, typeof(Image)).GetComponent<Image>();
			mode.highScoreLabel = Make("highScore", mode.go.transform, typeof(Text)).GetComponent<Text>();
		}
	}

	/// <summary>A tab's button and its closed container; a scrolling tab's swatches sit in the container's first child.</summary>
	static ScrollRect Tab(GarageTab tab, GameObject parent, string name, bool scrolling) {
		// Button and container are siblings under the parent, not nested, so closing the container
		// leaves the tab's button visible.
		tab.button = Make(name + "Tab", parent.transform);
		tab.container = Make(name + "Container", parent.transform);
		tab.container.SetActive(false);
		if (!scrolling) return null;
		// The ScrollRect goes on the container itself, and its content is the List child that the
		// swatches are filled into.
		ScrollRect scroll = tab.container.AddComponent<ScrollRect>();
		scroll.content = (RectTransform)Make(name + "List", tab.container.transform).transform;
		return scroll;
	}
}
