// Stand-in for HSBColor, a colour in hue, saturation, brightness (all 0-1) and alpha, with
// conversion from and to UnityEngine.Color.
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a) {
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public static HSBColor FromColor(Color color) {
		float max = Math.Max(color.r, Math.Max(color.g, color.b));
		float min = Math.Min(color.r, Math.Min(color.g, color.b));
		float delta = max - min;

		float hue = 0f;
		if (delta > 0f) {
			if (max == color.r) {
				hue = (color.g - color.b) / delta;
				if (hue < 0f) hue += 6f;
			} else if (max == color.g) {
				hue = (color.b - color.r) / delta + 2f;
			} else {
				hue = (color.r - color.g) / delta + 4f;
			}
			hue /= 6f;
		}

		float saturation = max > 0f ? delta / max : 0f;
		return new HSBColor(hue, saturation, max, color.a);
	}

	/// <summary>Saturation and brightness outside 0-1 are clamped; hue wraps around.</summary>
	public Color ToColor() {
		float saturation = Mathf.Clamp01(s);
		float brightness = Mathf.Clamp01(b);
		float hue = h - (float)Math.Floor(h);

		float sector = hue * 6f;
		int i = (int)Math.Floor(sector) % 6;
		float f = sector - (float)Math.Floor(sector);
		float p = brightness * (1f - saturation);
		float q = brightness * (1f - saturation * f);
		float t = brightness * (1f - saturation * (1f - f));

		switch (i) {
		case 0: return new Color(brightness, t, p, a);
		case 1: return new Color(q, brightness, p, a);
		case 2: return new Color(p, brightness, t, a);
		case 3: return new Color(p, q, brightness, a);
		case 4: return new Color(t, p, brightness, a);
		default: return new Color(brightness, p, q, a);
		}
	}
}
