// Stand-in for the Vectrosity plug-in: VectorLine, Vector, LineType and Joins; lines hold their points and parameters, nothing is drawn.
using UnityEngine;

public enum LineType { Continuous, Discrete }

public enum Joins { Fill, Open }

public class VectorLine
{
	public string name;
	public Vector3[] points3;
	public Color color;
	public Material material;
	public float lineWidth;
	public LineType lineType;
	public Joins joins;
}

public static class Vector
{
	static Camera camera3D;
	static Color color = Color.white;
	static Material material;
	static float lineWidth = 1f;
	static LineType lineType;
	static Joins joins;

	public static void SetCamera3D(Camera camera) { camera3D = camera; }

	public static void SetLineParameters(Color lineColor, Material lineMaterial, float width, float capLength, int depth, LineType type, Joins lineJoins)
	{
		color = lineColor;
		material = lineMaterial;
		lineWidth = width;
		lineType = type;
		joins = lineJoins;
	}

	public static VectorLine MakeLine(string name, Vector3[] points)
	{
		return new VectorLine { name = name, points3 = points, color = color, material = material, lineWidth = lineWidth, lineType = lineType, joins = joins };
	}

	public static void DrawLine3D(VectorLine line) { }

	public static void DestroyLine(VectorLine line)
	{
		if (line != null) line.points3 = null;
	}
}
