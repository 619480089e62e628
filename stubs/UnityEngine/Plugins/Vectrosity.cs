// Stand-in for the Vectrosity plug-in: VectorLine, Vector, LineType and Joins; nothing is drawn.
using UnityEngine;

public enum LineType { Continuous }

public enum Joins { Open }

public class VectorLine
{
}

public static class Vector
{
	public static void SetCamera3D(Camera camera) { }

	public static void SetLineParameters(Color lineColor, Material lineMaterial, float width, float capLength, int depth, LineType type, Joins lineJoins) { }

	/// <summary>
	/// Ignores name and points, unlike Vectrosity.
	/// </summary>
	public static VectorLine MakeLine(string name, Vector3[] points) { return new VectorLine(); }

	public static void DrawLine3D(VectorLine line) { }

	public static void DestroyLine(VectorLine line) { }
}
