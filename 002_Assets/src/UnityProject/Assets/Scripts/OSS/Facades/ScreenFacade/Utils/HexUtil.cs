/*
 * Converts between integers and hex text and formats colours as eight-digit RGBA hex.
 */
using System;
using System.Globalization;

public static class HexUtil
{
		public static int HexToInt(string value)
		{
				try
				{
						NumberStyles hexStyle = NumberStyles.HexNumber;
						return int.Parse(value, hexStyle);
				}
				catch (Exception)
				{
						// Any parse failure, including null, empty or out-of-range text, yields 0,
						// e.g. "FF" gives 255 but "zz" gives 0.
						return 0;
				}
		}

		public static string IntToHex(int value)
		{
				string result = value.ToString("X");
				// Pads single digits only, so 10 gives "0A" while 300 stays "12C".
				if(result.Length == 1)
				{
						result = "0" + result;
				}

				return result;
		}

		public static string FloatToHex(float value)
		{
				return IntToHex(UnityEngine.Mathf.RoundToInt(value));
		}

		public static string ColorToHex(UnityEngine.Color color)
		{
				// Each channel is scaled to 0–255 and rounded, so (1, 0.2, 0, 1) gives "FF3300FF".
				return FloatToHex(color.r * 255f) + FloatToHex(color.g * 255f) + FloatToHex(color.b * 255f) + FloatToHex(color.a * 255f);
		}
}
