/*
 * Draws up to mSprites.Length atlas sprites side by side, each stretched to the widget's width and
 * height. Slots are set by index. Empty or unresolved names are skipped, and the next drawn sprite
 * takes the next position, so no gap is left.
 */
using UnityEngine;
using Common;

/// <summary>
/// A row of atlas sprites in fixed slots, each drawn one widget width wide.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/NGUI UIFixedArrayTexture")]
public class UIFixedArrayTexture : UIWidget
{
	public int ssss = 0;
	public UIAtlas mAtlas;
	public string[] mSprites = new string[1];
	
	protected Rect mInnerUV = new Rect();
	protected Rect mOuterUV = new Rect();

	public override Material material { get { return (mAtlas != null) ? mAtlas.spriteMaterial : null; } }
	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	
	/// <summary>
	/// Reallocates only for a positive length that differs from the current one. The new array
	/// starts empty, so earlier names are lost.
	/// </summary>
	public int SetSpriteLength
	{
		set
		{
			if(value > 0 && mSprites.Length != value)
			{
				mSprites = new string[value];
			}
		}
	}
	
	/// <summary>
	/// Counts non-empty slots, so three names with width 20 give 60, whether or not the names
	/// resolve.
	/// </summary>
	public float spriteWidth
	{
		get
		{
			int wordNum = 0;
			for(int i0 = 0, l0 = mSprites.Length; i0 < l0; i0++)
			{
				if(!string.IsNullOrEmpty(mSprites[i0])) wordNum++;
			}
			
			return wordNum * width;
		}
	}

	void OnEnable () 
	{
		base.OnEnable();
	}

	protected override void OnFinish ()
	{
		base.OnFinish();
	}

	/// <summary>
	/// Set sprite's spriteName
	/// </summary>
	public bool SetSpritesContent (int index, string str)
	{
		// Returns true for any in-range index, even when the name is unchanged; only a real change
		// marks the widget as changed.
		var result = false;
		if(index >= 0 && index < mSprites.Length)
		{
			result = true;
			if (!string.Equals (mSprites[index], str))
			{
				mSprites[index] = str;
				MarkAsChanged ();
			}
		}
		return result;
	}
	
	public void ClearAllSprite()
	{
		for(int i0 = 0; i0 < mSprites.Length; i0++)
		{
			mSprites[i0] = null;
		}
		MarkAsChanged();
	}

	public override Vector4 drawingDimensions
	{
		get
		{
			return base.drawingDimensions;
		}
	}

	/// <summary>
	/// Virtual function called by the UIPanel that fills the buffers.
	/// </summary>
	
	public override void OnFill (BufferedValueList<Vector2> verts
		, BufferedValueList<Vector2> uvs, BufferedValueList<Color32> cols)
	{
		if (mAtlas == null) return;
		SimpleFill(verts, uvs, cols);
	}
	
	protected void SimpleFill (BufferedValueList<Vector2> verts
		, BufferedValueList<Vector2> uvs, BufferedValueList<Color32> cols)
	{
		if(mainTexture == null) return;
		
		Texture tex = mainTexture;
		var dimension = drawingDimensions;
		// Left pivots lay slots rightward from dimension.x, and all other pivots lay them
		// leftward. With width 20 and Pivot.Right, the second drawn sprite starts at dimension.x -
		// 20.
		int iSign = pivot == Pivot.Left || pivot == Pivot.TopLeft || pivot == Pivot.BottomLeft ? 1 : -1;
		var wordNum = 0;

		Color32 c = color;
		
		for (int i0 = 0, l0 = mSprites.Length; i0 < l0; i0++)
		{
			UISpriteData sprite = mAtlas.GetSprite(mSprites[i0]);
			if (sprite == null) continue;
			// UVs come from the outer rect, so the whole sprite, borders included, fills each
			// quad.
			mOuterUV.Set(sprite.x, sprite.y, sprite.width, sprite.height);
			mInnerUV.Set(sprite.x + sprite.borderLeft, sprite.y + sprite.borderTop,
				sprite.width - sprite.borderLeft - sprite.borderRight,
				sprite.height - sprite.borderBottom - sprite.borderTop);
			
			NGUIMath.ConvertToTexCoords(ref mOuterUV, tex.width, tex.height);
			NGUIMath.ConvertToTexCoords(ref mInnerUV, tex.width, tex.height);

			Vector2 tempUV0 = new Vector2(mOuterUV.xMin, mOuterUV.yMin);
			Vector2 tempUV1 = new Vector2(mOuterUV.xMax, mOuterUV.yMax);
			
			// Each quad spans dimension.y to dimension.w vertically and one widget width
			// horizontally from x.
			float x = dimension.x + width * wordNum * iSign;
			verts.Add(new Vector2(x            , dimension.y));
			verts.Add(new Vector2(x            , dimension.w));
			verts.Add(new Vector2(x + width    , dimension.w));
			verts.Add(new Vector2(x + width    , dimension.y));
			
			uvs.Add(ref tempUV0);
			uvs.Add(new Vector2(tempUV0.x, tempUV1.y));
			uvs.Add(ref tempUV1);
			uvs.Add(new Vector2(tempUV1.x, tempUV0.y));
			cols.Add(c);
			cols.Add(c);
			cols.Add(c);
			cols.Add(c);
			wordNum++;
		}
	}

}
