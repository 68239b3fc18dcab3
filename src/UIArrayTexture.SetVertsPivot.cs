using UnityEngine;
using Common;

public partial class UIArrayTexture
{
	/// <summary>
	/// OnFill lays the row out from x = 0 rightward, centred on y = 0; this moves its quads, the
	/// verts from start on, so that the widget's pivot sits at the origin instead.
	/// </summary>
	void SetVertsPivot(BufferedValueList<Vector2> verts, int start, float width, float height)
	{
		Vector2 offset = pivotOffset;
		float dx = -offset.x * width;
		float dy = (0.5f - offset.y) * height;
		Vector2[] buffer = verts.buffer;
		for (int i = start; i < verts.size; i++)
		{
			buffer[i].x += dx;
			buffer[i].y += dy;
		}
	}
}
