/*
 * Checks the geometry of UIArrayTexture and UIFixedArrayTexture. Each test builds a two-sprite
 * atlas, fills the widget, and compares vertex positions at four per drawn quad. Fill also asserts
 * that vertices, UVs and colours grow in step.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;
using Xunit;

public class WidgetTests
{
    static UIAtlas Atlas()
    {
        // Sprite a is 10 by 20, and b is 12 by 16 at x 10, both on a 100 by 50 texture.
        var atlas = new GameObject("atlas").AddComponent<UIAtlas>();
        atlas.spriteMaterial = new Material { mainTexture = new Texture2D(100, 50) };
        atlas.spriteList.Add(new UISpriteData { name = "a", width = 10, height = 20 });
        atlas.spriteList.Add(new UISpriteData { name = "b", x = 10, width = 12, height = 16 });
        return atlas;
    }

    static BufferedValueList<Vector2> Fill(UIWidget widget)
    {
        var verts = new BufferedValueList<Vector2>();
        var uvs = new BufferedValueList<Vector2>();
        var cols = new BufferedValueList<Color32>();
        widget.OnFill(verts, uvs, cols);
        Assert.Equal(verts.size, uvs.size);
        Assert.Equal(verts.size, cols.size);
        return verts;
    }

    [Fact]
    public void ArrayTextureDrawsAQuadAGlyphScaledAndShiftedToThePivot()
    {
        TestEnv.Reset();
        var widget = new GameObject("digits").AddComponent<UIArrayTexture>();
        widget.atlas = Atlas();
        // An x scale of 1.5 makes a 15 wide and b 18 wide. The row is therefore 33 wide and 20
        // high, the tallest glyph, and the unknown name adds nothing.
        widget.SetFontSize(1.5f, 1f);
        widget.SetStrContent(new List<string> { "a", "unknown", "b" });
        widget.SetPrivot(UIWidget.Pivot.BottomRight);

        var size = widget.drawingDimensions;
        Assert.Equal(33, widget.width);
        Assert.Equal(20, widget.height);
        // With a BottomRight pivot, the drawing area starts at -33 on x.
        Assert.Equal(-33f, size.x);

        var verts = Fill(widget);
        Assert.Equal(8, verts.size);
        // Glyph a: 15 wide, 20 high, moved so the bottom-right corner of the row is the origin.
        Assert.Equal(new Vector2(-33, 0), verts.buffer[0]);
        Assert.Equal(new Vector2(-18, 20), verts.buffer[2]);
        // Glyph b: 18 wide, 16 high, centred on the row.
        Assert.Equal(new Vector2(-18, 2), verts.buffer[4]);
        Assert.Equal(new Vector2(0, 18), verts.buffer[6]);
    }

    [Fact]
    public void AddIntToStringListGivesTheDigitsWithSignAndTag()
    {
        var digits = new List<string>();
        // For -305 with tag r, the sign and then each digit are added, each prefixed by r. For 0 a
        // single untagged digit is added, and a null list returns false.
        Assert.True(UIArrayTexture.AddIntToStringList(-305, digits, "r"));
        Assert.True(UIArrayTexture.AddIntToStringList(0, digits));
        Assert.Equal(new[] { "r-", "r3", "r0", "r5", "0" }, digits);
        Assert.False(UIArrayTexture.AddIntToStringList(1, null));
    }

    [Fact]
    public void FixedArrayTextureDrawsAWidgetWideQuadAFilledSlotInThePivotsDirection()
    {
        TestEnv.Reset();
        var widget = new GameObject("slots").AddComponent<UIFixedArrayTexture>();
        widget.atlas = Atlas();
        // The widget has three slots, so index 3 is refused.
        widget.SetSpriteLength = 3;
        widget.width = 10;
        widget.height = 20;
        Assert.True(widget.SetSpritesContent(0, "a"));
        Assert.True(widget.SetSpritesContent(2, "b"));
        Assert.False(widget.SetSpritesContent(3, "a"));
        Assert.Equal(20f, widget.spriteWidth);

        // Slot 1 is empty, so only two quads are drawn. With a Left pivot, slot 0 starts at x 0
        // and slot 2 at x 10, both from y -10.
        widget.pivot = UIWidget.Pivot.Left;
        var verts = Fill(widget);
        Assert.Equal(8, verts.size);
        Assert.Equal(new Vector2(0, -10), verts.buffer[0]);
        Assert.Equal(new Vector2(10, -10), verts.buffer[4]);

        // With a Right pivot the slots run leftwards, with slot 0 starting at -10 and slot 2 at
        // -20.
        widget.pivot = UIWidget.Pivot.Right;
        verts = Fill(widget);
        Assert.Equal(new Vector2(-10, -10), verts.buffer[0]);
        Assert.Equal(new Vector2(-20, -10), verts.buffer[4]);
    }
}
