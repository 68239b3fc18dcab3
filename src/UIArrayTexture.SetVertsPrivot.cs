using UnityEngine;
using Common;

public partial class UIArrayTexture
{
	/// <summary>
	/// OnFill lays the row out from x = 0 rightward, centred on y = 0; this moves its quads, the
	/// last four verts a glyph, so that the widget's pivot sits at the origin instead.
	/// </summary>
	void SetVertsPrivot(BufferedValueList<Vector2> verts, float width, float height)
	{
		Vector2 offset = pivotOffset;
		float dx = -offset.x * width;
		float dy = (0.5f - offset.y) * height;
		Vector2[] buffer = verts.buffer;
		for (int i = verts.size - mSprites.Count * 4; i < verts.size; i++)
		{
			buffer[i].x += dx;
			buffer[i].y += dy;
		}
	}
}
