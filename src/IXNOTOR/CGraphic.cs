using System;
using System.Globalization;
using UnityEngine;

namespace IXNOTOR
{
	public static class CGraphic
	{
		// rgba: "r,g,b[,a]" with 0-255 components; the alpha comes from the alpha argument (0-255), not from the text.
		public static Color CreateRGBAColor(string rgba, int alpha)
		{
			string[] c = rgba.Split(',');
			float r = float.Parse(c[0].Trim(), CultureInfo.InvariantCulture);
			float g = float.Parse(c[1].Trim(), CultureInfo.InvariantCulture);
			float b = float.Parse(c[2].Trim(), CultureInfo.InvariantCulture);
			return new Color(r / 255f, g / 255f, b / 255f, alpha / 255f);
		}
	}
}
