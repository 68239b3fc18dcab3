// Replacement for NGUI's UIAtlas, UISpriteData and NGUIMath (an asset-store library), written from
// the launcher's calls: sprites by name, and by a key that remembers where the name was found.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
	public string name;
	public int x, y, width, height;
	public int borderLeft, borderRight, borderTop, borderBottom;
}

public class UIAtlas : MonoBehaviour
{
	/// <summary>A sprite's name and its index in spriteList when it was last found.</summary>
	public struct SpriteKey
	{
		public string name;
		public int index;
	}

	public Material spriteMaterial;
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		SpriteKey key;
		return GetSpritePro(name, out key);
	}

	public UISpriteData GetSpritePro(string name, out SpriteKey key)
	{
		key = new SpriteKey { name = name, index = string.IsNullOrEmpty(name) ? -1 : spriteList.FindIndex(s => s.name == name) };
		return key.index < 0 ? null : spriteList[key.index];
	}

	/// <summary>A key gone stale (the list changed) is resolved again by name and handed back.</summary>
	public UISpriteData GetSprite(ref SpriteKey key)
	{
		if (key.index >= 0 && key.index < spriteList.Count && spriteList[key.index].name == key.name)
		{
			return spriteList[key.index];
		}
		return GetSpritePro(key.name, out key);
	}
}

public static class NGUIMath
{
	/// <summary>A pixel rect with its origin top-left to a UV rect with its origin bottom-left.</summary>
	public static void ConvertToTexCoords(ref Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return;
		rect = new Rect(rect.xMin / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
	}
}
