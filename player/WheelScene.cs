// The bonus wheel of the main menu: MiniGameController, its panel (container) with the pin and the strip of prize
// pieces on a Rigidbody2D, laid out from the prize table (MiniGameController.json): `count` pieces a prize, one
// PieceWidth apart (totalLength = pieces x PieceWidth), the first three repeated after totalLength so that the
// wrapped strip still has a piece under the pin; each piece shows its prize (MiniGamePiece.prepare, whose result
// the saved scene holds). The pin and the pieces have BoxCollider2D (the pin a trigger), so a piece passing the
// pin gets OnTriggerEnter2D. A piece's reveal face ("button" to view a won car or tire,
// "iconClose", "youwinLabel") is hidden until the reveal shows it; its buttons run the piece's handlers. The wheel
// is scaled as its screen-space canvas was: one unit is one screen pixel at the depth its swipe reads the mouse at
// (1.247 in front of the menu camera, 60 degrees).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	const float PieceWidth = 250f;

	static void Wheel(Transform canvas) {
		MiniGameController wheel = Make("MiniGameController", canvas, typeof(MiniGameController)).GetComponent<MiniGameController>();
		wheel.transform.localScale = Vector3.one * (2f * 1.247f * Mathf.Tan(30f * Mathf.Deg2Rad) / Screen.height);
		Transform container = wheel.container = Closed("container", wheel.transform).transform;
		wheel.pieces = (RectTransform)Make("pieces", container, typeof(Rigidbody2D)).transform;
		wheel.pieces.GetComponent<Rigidbody2D>().isKinematic = true;
		wheel.topPin = Make("topPin", container, typeof(BoxCollider2D)).transform;
		BoxCollider2D pin = wheel.topPin.GetComponent<BoxCollider2D>();
		pin.isTrigger = true;
		pin.size = new Vector2(4f, 200f);
		wheel.bottomPin = Make("bottomPin", container).transform;
		wheel.coinRain7Seconds = Closed("coinRain7Seconds", container);
		wheel.coinRain3Seconds = Closed("coinRain3Seconds", container);
		wheel.confettiRain2Seconds = Closed("confettiRain2Seconds", container);

		List<MiniGamePieceData> strip = new List<MiniGamePieceData>();
		foreach (MiniGamePieceData d in wheel.pieceDatas) for (int i = 0; i < d.count; i++) strip.Add(d);
		for (int i = 0; i < strip.Count + 3; i++) {
			GameObject piece = Make("piece" + i, wheel.pieces, typeof(MiniGamePiece), typeof(BoxCollider2D));
			piece.transform.localPosition = new Vector3(i * PieceWidth, 0f, 0f);
			piece.GetComponent<BoxCollider2D>().size = new Vector2(PieceWidth, 200f);
			MiniGamePieceData d = strip[i % strip.Count];
			MiniGamePiece p = piece.GetComponent<MiniGamePiece>();
			p.data = new MiniGamePieceData { type = d.type, amount = d.amount };
			p.text = Make("text", piece.transform, typeof(Text)).GetComponent<Text>();
			p.iconCoin = Make("iconCoin", piece.transform, typeof(Image)).GetComponent<Image>();
			p.iconTicket = Make("iconTicket", piece.transform, typeof(Image)).GetComponent<Image>();
			p.iconCar = Make("iconCar", piece.transform, typeof(Image)).GetComponent<Image>();
			p.iconTire = Make("iconTire", piece.transform, typeof(Image)).GetComponent<Image>();
			p.prepare();
			p.youwinLabel = Closed("youwinLabel", piece.transform).AddComponent<Text>();
			p.button = Closed("button", piece.transform).AddComponent<Image>();
			p.button.gameObject.AddComponent<Button>().onClick.AddListener(p.buttonViewITEMClicked);
			p.iconClose = Closed("iconClose", piece.transform).AddComponent<Image>();
			p.iconClose.gameObject.AddComponent<Button>().onClick.AddListener(p.closeClicked);
		}
	}

	/// <summary>A new object, inactive until the game shows it.</summary>
}
