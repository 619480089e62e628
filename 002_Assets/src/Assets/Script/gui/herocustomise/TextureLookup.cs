/*
 * Converts colours between RGB and HSV with the hexcone formulas; HSVtoRGB takes the same ranges
 * that RGBtoHSV produces.
 */
using UnityEngine;

public class TextureLookup
{
	// r, g, b, S, V in 0..1; H in degrees 0..360
	public static void RGBtoHSV( float r, float g, float b, out float H, out float S, out float V )
	{
		float max = Mathf.Max( r, Mathf.Max( g, b ) );
		float min = Mathf.Min( r, Mathf.Min( g, b ) );
		float delta = max - min;
		
		V = max;
		// Black gets zero saturation, which also avoids a division by zero.
		S = ( max > 0f ) ? delta / max : 0f;
		
		// Greys have no hue, so H is set to 0.
		if ( delta <= 0f )
		{
			H = 0f;
			return;
		}
		
		if ( r >= max )
		{
			H = ( g - b ) / delta;			// between yellow and magenta
		}
		else if ( g >= max )
		{
			H = 2f + ( b - r ) / delta;		// between cyan and yellow
		}
		else
		{
			H = 4f + ( r - g ) / delta;		// between magenta and cyan
		}
		
		H *= 60f;
		// Wraps negative hues, e.g. r=1, g=0, b=0.5 gives (0-0.5)/1 = -0.5, times 60 is -30, plus
		// 360 gives 330.
		if ( H < 0f )
		{
			H += 360f;
		}
	}
	
	public static void HSVtoRGB( out float R, out float G, out float B, float H, float S, float V )
	{
		if ( S <= 0f )
		{
			R = G = B = V;	// grey
			return;
		}
		
		// Wraps any hue into sixths 0..6, e.g. H=-30 gives -0.5, plus 6 gives 5.5, sector 5; with
		// S=1 and V=1 that yields R=1, G=0, B=0.5.
		float sector = ( H % 360f ) / 60f;
		if ( sector < 0f )
		{
			sector += 6f;
		}
		int i = Mathf.FloorToInt( sector );
		float f = sector - i;
		float p = V * ( 1f - S );
		float q = V * ( 1f - S * f );
		float t = V * ( 1f - S * ( 1f - f ) );
		
		switch ( i )
		{
			case 0:		R = V; G = t; B = p; break;
			case 1:		R = q; G = V; B = p; break;
			case 2:		R = p; G = V; B = t; break;
			case 3:		R = p; G = q; B = V; break;
			case 4:		R = t; G = p; B = V; break;
			default:	R = V; G = p; B = q; break;
		}
	}
}
