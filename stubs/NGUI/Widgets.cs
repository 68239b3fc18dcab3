// Replacement for NGUI's UITexture, UILabel, UIRoot, NGUITools and UIEventListener (an asset-store
// library), written from the launcher's calls. Nothing is drawn and no input arrives here.
using UnityEngine;

public class UITexture : UIWidget
{
	Texture mTexture;

	public override Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; MarkAsChanged(); }
	}
}

public class UILabel : UIWidget
{
	string mText = string.Empty;

	public string text { get { return mText; } set { mText = value ?? string.Empty; MarkAsChanged(); } }
}

public class UIRoot : MonoBehaviour
{
}

public static class NGUITools
{
	/// <summary>A descendant by an "a/b/c" path.</summary>
	public static Transform FindChild(Transform trans, string path)
	{
		return trans.Find(path);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		var listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}
