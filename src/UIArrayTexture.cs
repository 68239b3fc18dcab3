/*
 * Draws a horizontal row of atlas sprites chosen by name, one quad per sprite, sized from the
 * sprites themselves. UpdateNumText turns the names into resolved sprite keys. drawingDimensions
 * and OnFill both re-resolve each key, store it back, and skip keys that no longer resolve.
 * AddIntToStringList builds the name list for a number, optionally with a prefix on each entry.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;

/// <summary>
/// A row of glyph sprites from an atlas, such as the digits of a number.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/NGUI ArrayTexture")]
public partial class UIArrayTexture : UIWidget
{
	[HideInInspector][SerializeField] private UIAtlas mAtlas;
	[HideInInspector][SerializeField] private float mFontWidthScale = 1.0f;
	[HideInInspector][SerializeField] private float mFontHeightScale = 1.0f;

	/// <summary>
	/// Scratch rect that OnFill reuses for each glyph's UV area.
	/// </summary>
	protected Rect mInnerUV = new Rect();
	protected List<UIAtlas.SpriteKey> mSprites = new List<UIAtlas.SpriteKey>();

	public override Material material { get { return (mAtlas != null) ? mAtlas.spriteMaterial : null; } }
	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

	public bool isEmpty { get { return mSprites == null || mSprites.Count == 0; } }
	
	public void SetFontSize(float widthScale, float heightScale)
	{
		mFontWidthScale = widthScale;
		mFontHeightScale = heightScale;
		MarkAsChanged();
	}

	public void SetStrContent(List<string> str, Color color)
	{
		this.color = color;
		SetStrContent(str);
	}

	public void SetStrContent(List<string> str)
	{
		UpdateNumText(str);
		MarkAsChanged();
	}

	public void ClearAllSprite()
	{
		mSprites.Clear();
		MarkAsChanged();
	}

	/// <summary>
	/// Replaces the keys only when the list and atlas are present and the atlas has sprites;
	/// otherwise the old keys stay. Names the atlas cannot resolve are dropped, so the row can be
	/// shorter than showStr.
	/// </summary>
	public void UpdateNumText(List<string> showStr)
	{
		if (showStr != null && mAtlas != null && mAtlas.spriteList.Count > 0)
		{
			mSprites.Clear();
			for (int i0 = 0, l0 = showStr.Count; i0 < l0; i0++)
			{
				UIAtlas.SpriteKey key;
				if(mAtlas.GetSpritePro(showStr[i0], out key) != null)
				{
					mSprites.Add(key);
				}
			}
		}
	}
	
	public void SetPrivot(UIWidget.Pivot pivot)
	{
		this.pivot = pivot;
	}

	/// <summary>
	/// Sets the widget size from the glyphs before returning the base dimensions. For example,
	/// widths 10 and 12, heights 20 and 18, and both scales at 1.5 give mWidth 33 and mHeight 30.
	/// </summary>
	public override Vector4 drawingDimensions
	{
		get
		{
			float totalWidth = 0;
			float maxHeight = 0;
			for (int i0 = 0, l0 = mSprites.Count; i0 < l0; i0++)
			{
				UIAtlas.SpriteKey key = mSprites[i0];
				// GetSprite may update the key, so the key is written back into the list.
				var sprite = mAtlas.GetSprite(ref key);
				mSprites[i0] = key;
				if (sprite == null) continue;
				totalWidth += sprite.width;
				if(sprite.height > maxHeight)
					maxHeight = sprite.height;
			}
			mWidth = (int)(totalWidth * mFontWidthScale);
			mHeight = (int)(maxHeight * mFontHeightScale);
			return base.drawingDimensions;
		}
	}

	public bool isValid { get { return mAtlas != null ; } }

	public override void MakePixelPerfect ()
	{
		if (!isValid) return;

		base.MakePixelPerfect();
	}

	public override void OnFill(BufferedValueList<Vector2> verts
		, BufferedValueList<Vector2> uvs, BufferedValueList<Color32> cols)
	{
		if (mAtlas == null) return;

		Texture tex = mainTexture;
		if (tex == null) return;

		if(mSprites.Count == 0) return;

		// x advances by each glyph's scaled width, and maxHeight tracks the tallest scaled glyph
		// for pivot placement.
		float x = 0;
		float maxHeight = 0, glyphHeight = 0;
		
		Color32 c = color;
		Vector2 uv0 = Vector2.zero, uv1 =  Vector2.one;
		int start = verts.size;
		for (int i0 = 0, l0 = mSprites.Count; i0 < l0; i0++)
		{
			UIAtlas.SpriteKey key = mSprites[i0];
			var sprite = mAtlas.GetSprite(ref key);
			mSprites[i0] = key;
			// An unresolved glyph is skipped, as drawingDimensions skips it.
			if (sprite == null) continue;
			mInnerUV.Set(sprite.x + sprite.borderLeft, sprite.y + sprite.borderTop,
				sprite.width - sprite.borderLeft - sprite.borderRight,
				sprite.height - sprite.borderBottom - sprite.borderTop);
			NGUIMath.ConvertToTexCoords(ref mInnerUV, tex.width, tex.height);
			uv0.x = mInnerUV.xMin;
			uv0.y = mInnerUV.yMin;
			uv1.x = mInnerUV.xMax;
			uv1.y = mInnerUV.yMax;

			// Each quad is centred on y = 0, so a glyph 20 high at height scale 1 spans -10 to 10.
			glyphHeight = sprite.height * mFontHeightScale;
			if(maxHeight < glyphHeight)
				maxHeight = glyphHeight;
			
			glyphHeight /= 2;

			// Space is reserved first, the raw buffers are written by index, and then each size is
			// advanced by 4.
			verts.RequireSpace(4);
			uvs.RequireSpace(4);
			cols.RequireSpace(4);
			
			Vector2[] oVerts = verts.buffer;
			Vector2[] oUVs = uvs.buffer;
			Color32[] oCols = cols.buffer;
		
			int vertIndex = verts.size;
			int uvIndex = uvs.size;
			int colIndex = cols.size;
			
			// Vertices run bottom-left, top-left, top-right, bottom-right, and the UVs below
			// follow the same order.
			oVerts[vertIndex].x = x;
			oVerts[vertIndex++].y = -glyphHeight;
			
			oVerts[vertIndex].x = x;
			oVerts[vertIndex++].y = glyphHeight;
			
			x += sprite.width * mFontWidthScale;
			oVerts[vertIndex].x = x;
			oVerts[vertIndex++].y = glyphHeight;
			
			oVerts[vertIndex].x = x;
			oVerts[vertIndex++].y = -glyphHeight;
			
			oUVs[uvIndex++] = uv0;
			
			oUVs[uvIndex].x = uv0.x;
			oUVs[uvIndex++].y = uv1.y;
			
			oUVs[uvIndex++] = uv1;
			
			oUVs[uvIndex].x = uv1.x;
			oUVs[uvIndex++].y = uv0.y;
			
			oCols[colIndex++] = c;
			oCols[colIndex++] = c;
			oCols[colIndex++] = c;
			oCols[colIndex++] = c;
			
			verts.size = vertIndex;
			uvs.size = uvIndex;
			cols.size = colIndex;
		}

		// x ends as the row's scaled width.
		SetVertsPivot(verts, start, x, maxHeight);
	}

    /// <summary>
    /// Shared digit strings, so each appended digit reuses one instance per digit value.
    /// </summary>
    private static string[] numStrs = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
    private static List<string> tempStrList = new List<string>(20);

	/// <summary>
	/// Appends the decimal digits of number to str in reading order, each prefixed by tagStr when
	/// one is given. For -305 with tag "r" it adds "r-", "r3", "r0", "r5". Zero yields a single "0".
	/// Shares a static scratch list, so it is not reentrant.
	/// </summary>
	public static bool AddIntToStringList(int number, List<string> str, string tagStr = null)
	{
		if (str == null)
		{
			return false;
		}

		bool hasTag = !string.IsNullOrEmpty(tagStr);
		if (number < 0)
		{
			if(hasTag)
			{
				str.Add(tagStr + "-");
			}
			else
			{
				str.Add("-");
			}
			number = -number;
		}
		tempStrList.Clear();

		// Digits come out least significant first, so 305 gives 5, 0, 3, and the loop below
		// reverses them.
		do
		{
			tempStrList.Add(numStrs[number % 10]);
			number = number / 10;
		}
		while (number != 0);

		for(int i = tempStrList.Count - 1; i >= 0; i--)
		{
			if(hasTag)
			{
				str.Add(tagStr + tempStrList[i]);
			}
			else
			{
				str.Add(tempStrList[i]);
			}
		}
		
		return true;
	}
}
