// Replacement for NGUI's UIWidget (an asset-store library), written from the launcher's calls:
// size, pivot, colour and geometry, with no renderer or panel behind it.
using Common;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	protected int mWidth = 100;
	protected int mHeight = 100;
	Pivot mPivot = Pivot.Center;

	public Color color { get; set; } = Color.white;
	public int width { get { return mWidth; } set { mWidth = value; MarkAsChanged(); } }
	public int height { get { return mHeight; } set { mHeight = value; MarkAsChanged(); } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; MarkAsChanged(); } }

	/// <summary>The pivot's place in the widget: x 0 left to 1 right, y 0 bottom to 1 top.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	public virtual Material material { get { return null; } }

	public virtual Texture mainTexture
	{
		get { var mat = material; return mat != null ? mat.mainTexture : null; }
		set { throw new System.NotSupportedException(GetType().Name + " takes its texture from its material"); }
	}

	/// <summary>Left, bottom, right and top edges, relative to the pivot.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			var offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	/// <summary>NGUI rebuilds the widget's panel here; there is no panel in this replacement.</summary>
	public virtual void MarkAsChanged()
	{
	}

	/// <summary>Moves the widget onto whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		var pos = transform.localPosition;
		transform.localPosition = new Vector3(System.MathF.Round(pos.x), System.MathF.Round(pos.y), pos.z);
		MarkAsChanged();
	}

	public virtual void OnFill(BufferedValueList<Vector2> verts, BufferedValueList<Vector2> uvs, BufferedValueList<Color32> cols)
	{
	}

	protected virtual void OnEnable()
	{
		MarkAsChanged();
	}

	protected virtual void OnFinish()
	{
	}
}
