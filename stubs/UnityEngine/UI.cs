// Stand-in for the engine's UI components (UnityEngine.UI) and the UI types of UnityEngine (CanvasGroup, UIVertex)
// that the game uses. Plain holders of what is set; nothing is drawn. Slider keeps its value in range and raises
// onValueChanged when it changes; Button holds its onClick event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public struct UIVertex { }

	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
	}
}

namespace UnityEngine.UI {
	public class Graphic : UIBehaviour {
		static Material defaultMaterial;
		Material materialValue;
		public Color color = Color.white;
		/// <summary>The set material, or the shared default UI material when none is set.</summary>
		public virtual Material material {
			get { return materialValue ?? (defaultMaterial ?? (defaultMaterial = new Material { name = "Default UI Material" })); }
			set { materialValue = value; }
		}
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual void SetNativeSize() { }
		/// <summary>Fills the vertices to draw; never called here, as nothing is drawn.</summary>
		protected virtual void OnFillVBO(List<UIVertex> vbo) { }
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		public string text = "";
	}

	public class Image : MaskableGraphic {
		float fill = 1f;
		public Sprite sprite;
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		/// <summary>Sizes the rect to the sprite's size in pixels.</summary>
		public override void SetNativeSize() {
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic {
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
		public override void SetNativeSize() {
			if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
		}
	}

	public class Selectable : UIBehaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		float minValueField, maxValueField = 1f, valueField;
		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue { set { minValueField = value; Set(valueField, true); } }
		public float maxValue { set { maxValueField = value; Set(valueField, true); } }
		public float value { get { return valueField; } set { Set(value, true); } }
		public float normalizedValue {
			set { this.value = Mathf.Lerp(minValueField, maxValueField, value); }
		}
		void Set(float input, bool send) {
			float v = Mathf.Clamp(input, Mathf.Min(minValueField, maxValueField), Mathf.Max(minValueField, maxValueField));
			if (v == valueField) return;
			valueField = v;
			if (send) onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable {
		public string text = "";
	}

	public class ScrollRect : UIBehaviour {
		public RectTransform content;
	}

	public class Shadow : UIBehaviour {
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
	}

	public class Mask : UIBehaviour { }

	public class HorizontalLayoutGroup : UIBehaviour { }
}
