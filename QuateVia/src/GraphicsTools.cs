/*
 * Draws 2D lines, cubic Bezier curves and rectangles as textured quads at z = 0 with Unity's
 * immediate-mode GL API. DrawBezierLine samples the curve through CubeBezier and draws each span
 * with DrawLine. DrawRectangle sets the pass of the material it is given, while DrawLine draws
 * with whatever material pass is already active, so callers set one first.
 */
using UnityEngine;
public static class GraphicsTools {

	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width) {
		Vector3 a = new Vector3(pointA.x, pointA.y, 0);
		Vector3 b = new Vector3(pointB.x, pointB.y, 0);
		Vector2 normal = b - a;
		float length = normal.magnitude;
		// Points closer than 0.001 units draw nothing, which also keeps the division below away
		// from a near-zero length.
		if (length < 0.001f) return;
		// side is the unit normal of the line: direction (3, 0) gives (0, 1), so width 4 puts the
		// quad corners 2 units above and below each end.
		Vector3 side = new Vector3(-normal.y / length, normal.x / length, 0);
		Vector3 a0 = a + side * width / 2;
		Vector3 a2 = a + side * width / -2;
		Vector3 b0 = b + side * width / 2;
		Vector3 b2 = b + side * width / -2;

		GL.Begin(GL.QUADS);
		GL.Color(color);
		GL.TexCoord2(1f, 0f); GL.Vertex3(a2.x, a2.y, a2.z);
		GL.TexCoord2(1f, 1f); GL.Vertex3(a0.x, a0.y, a0.z);
		GL.TexCoord2(0f, 1f); GL.Vertex3(b0.x, b0.y, b0.z);
		GL.TexCoord2(0f, 0f); GL.Vertex3(b2.x, b2.y, b2.z);
		GL.End();

	}

	/// <summary>
	/// antiAlias is not used. The curve is drawn as segments lines, from start (t = 0) to end
	/// (t = 1).
	/// </summary>
	public static void DrawBezierLine(Vector2 start, Vector2 startTangent, Vector2 end, Vector2 endTangent, Color color, float width, bool antiAlias, int segments) {
		Vector2 last = CubeBezier(start, startTangent, end, endTangent, 0);
		// Draws `segments` straight pieces, ending at t = i / segments; zero or negative
		// `segments` draws nothing.
		for (int i = 1; i <= segments; i++) {
			Vector2 current = CubeBezier(start, startTangent, end, endTangent, (float)i / segments);
			DrawLine(last, current, color, width);
			last = current;
		}

	}

	private static Vector2 CubeBezier(Vector2 s, Vector2 st, Vector2 e, Vector2 et, float t) {
		float rt = 1 - t;
		// Cubic Bernstein form with st and et as the inner control points; at t = 0.5 the weights
		// are 0.125, 0.375, 0.375 and 0.125.
		return rt * rt * rt * s + 3 * rt * rt * t * st + 3 * rt * t * t * et + t * t * t * e;
	}

	/// <summary>
	/// Draws rectanle with material and color
	/// </summary>
	/// <param name="position">Screen coordinates</param>
	/// <param name="color">color</param>
	/// <param name="material">material</param>
	public static void DrawRectangle(Rect position, Color color, Material material) {
        if (material == null) {
            Debug.LogError("You have forgot to set a material.");
            return;
        }

        material.SetPass(0);

        GL.Begin(GL.QUADS);
        GL.Color(color);
        GL.TexCoord2(1F, 0F);
        GL.Vertex3(position.x, position.y, 0);

        GL.TexCoord2(1F, 1F);
        GL.Vertex3(position.x + position.width, position.y, 0);

        GL.TexCoord2(0F, 1F);
        GL.Vertex3(position.x + position.width, position.y + position.height, 0);

        GL.TexCoord2(0F, 0F);
        GL.Vertex3(position.x, position.y + position.height, 0);

        GL.End();
    }
}
