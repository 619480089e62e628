/*
 * Draws straight lines in immediate-mode GUI. It rotates the GUI matrix about the start point,
 * draws a horizontal strip of the line's length and thickness, and rotates back. Colour lines
 * share one cached 1×1 texture that is repainted only when the colour changes. Texture lines
 * either stretch a texture along the strip or tile it inside a GUI group.
 */
using UnityEngine;


public static class GuiHelper
{
	static private Texture2D _coloredLineTexture;
	static private Color _coloredLineColor;

	static public void DrawLine( Vector2 lineStart, Vector2 lineEnd, Color color )
	{
		DrawLine( lineStart, lineEnd, color, 1 );
	}

	static public void DrawLine( Vector2 lineStart, Vector2 lineEnd, Color color, int thickness )
	{
		// The cached texture is shared by all colour calls, so alternating colours repaints and
		// re-uploads it each time.
		if( _coloredLineTexture == null || _coloredLineColor != color )
		{
			_coloredLineColor = color;
			if( _coloredLineTexture == null ) _coloredLineTexture = new Texture2D( 1, 1 );
			_coloredLineTexture.SetPixel( 0, 0, _coloredLineColor );
			_coloredLineTexture.wrapMode = TextureWrapMode.Repeat;
			_coloredLineTexture.Apply();
		}
		DrawLineStretched( lineStart, lineEnd, _coloredLineTexture, thickness );
	}

	static public void DrawLineStretched( Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness )
	{
		// Find angle
		Vector2 diff = lineEnd - lineStart;
		// Angle in degrees from the slope. A dx of 0 gives ±90, since the division yields
		// infinity. The +180 below covers leftward lines, e.g. (0,0) to (-10,0) gives 180.
		float angle = ( diff.x == 0 && diff.y == 0 ) ? 0 : (180.0f / Mathf.PI) * Mathf.Atan( diff.y / diff.x );
		if( diff.x < 0 )
		{
			angle += 180;
		}

		if( thickness < 1 )
		{
			thickness = 1;
		}

		// Integer division happens first, so thickness 3 gives 1, placing the 3-pixel strip from
		// one pixel above the start point.
		int centerThicknessOffset = (int) Mathf.Ceil( (float) (thickness/2) );
		GUIUtility.RotateAroundPivot( angle, lineStart );
		GUI.DrawTexture( new Rect( lineStart.x, lineStart.y - centerThicknessOffset, diff.magnitude, thickness ), texture );
		// Rotating back restores the GUI matrix for later drawing.
		GUIUtility.RotateAroundPivot( -angle, lineStart );
	}

	static public void DrawLine( Vector2 lineStart, Vector2 lineEnd, Texture2D texture )
	{
		DrawLine( lineStart, lineEnd, texture, 1 );
	}

	static public void DrawLine( Vector2 lineStart, Vector2 lineEnd, Texture2D texture, int thickness )
	{
		// Find angle
		Vector2 diff = lineEnd - lineStart;
		float angle = ( diff.x == 0 && diff.y == 0 ) ? 0 : (180.0f / Mathf.PI) * Mathf.Atan( diff.y / diff.x );
		if( diff.x < 0 )
		{
			angle += 180;
		}

		if( thickness < 1 )
		{
			thickness = 1;
		}

		int centerThicknessOffset = (int) Mathf.Ceil( (float) (thickness / 2) );
		Rect lineArea = new Rect( lineStart.x,
									lineStart.y - centerThicknessOffset,
									Vector2.Distance( lineStart, lineEnd ),
									thickness );

		GUIUtility.RotateAroundPivot( angle, lineStart );
		GUI.BeginGroup( lineArea );

		// Tile the texture to thickness
		int iterationTotal = Mathf.RoundToInt( lineArea.width );
		int yIterationTotal = Mathf.RoundToInt( lineArea.height );
		for( int y = 0; y < yIterationTotal; y += texture.height )
		{
			for( int i = 0; i < iterationTotal; i += texture.width )
			{
				GUI.DrawTexture( new Rect( i, y, texture.width, texture.height ), texture );
			}
		}
		GUI.EndGroup();
		GUIUtility.RotateAroundPivot( -angle, lineStart );
	}
}
