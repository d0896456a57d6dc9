/*
 * Checks StudioUtility's texture steps with small hand-built textures. These cover recovering
 * colour and alpha from renders on black and white, finding the rectangle of visible pixels,
 * widening trim rectangles around a pivot, and cropping. They also write PNG and coordinate files
 * and read them back with StbImageSharp.
 */
using System.IO;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class StudioUtilityTextureTests : StudioScene
{
    private static Texture2D Texture(int width, int height, params (int x, int y, Color color)[] pixels)
    {
        var tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        // A new Color array is all zeros, so every pixel starts as transparent black before the
        // listed ones are set.
        tex.SetPixels(new Color[width * height], 0);
        foreach (var p in pixels)
        {
            tex.SetPixel(p.x, p.y, p.color);
        }
        return tex;
    }

    [Fact]
    public void ExtractTextureRecoversColourAndAlpha()
    {
        // C 0.6 at alpha 0.5 shows 0.3 on black and 0.8 on white; pixel 1 is background.
        Texture2D onBlack = Texture(2, 1, (0, 0, new Color(0.3f, 0.3f, 0.3f, 1)), (1, 0, Color.black));
        Texture2D onWhite = Texture(2, 1, (0, 0, new Color(0.8f, 0.8f, 0.8f, 1)), (1, 0, Color.white));

        // The expected alpha fits 1 - (0.8 - 0.3) = 0.5 and the colour 0.3 / 0.5 = 0.6. Pixel 1
        // changes fully between the two backgrounds and must come out as Color.clear.
        Texture2D tex = StudioUtility.ExtractTexture(onBlack, onWhite, 2, 1);

        Assert.Equal(0.6f, tex.GetPixel(0, 0).g, 3);
        Assert.Equal(0.5f, tex.GetPixel(0, 0).a, 3);
        Assert.Equal(Color.clear, tex.GetPixel(1, 0));
    }

    [Fact]
    public void CalcTextureBoundFindsTheVisibleRectangle()
    {
        Texture2D tex = Texture(8, 6, (2, 3, Color.white), (4, 1, Color.white), (5, 4, Color.white));

        // Bounds are inclusive pixel indices over all non-transparent pixels: x runs from 2 to 5
        // and y from 1 to 4.
        StudioUtility.CalcTextureBound(tex, out int minX, out int maxX, out int minY, out int maxY);

        Assert.Equal((2, 5, 1, 4), (minX, maxX, minY, maxY));
    }

    /// <summary>
    /// The running rectangle starts empty at MaxValue and MinValue, so the result is the given
    /// rectangle alone after any pivot adjustment on a 100 x 100 texture.
    /// </summary>
    private (int, int, int, int) TrimXY(int pivotX, int pivotY, int sttX, int endX, int sttY, int endY)
    {
        int trimSttX = int.MaxValue, trimEndX = int.MinValue, trimSttY = int.MaxValue, trimEndY = int.MinValue;
        StudioUtility.CalcTrimXY(studio, pivotX, pivotY, 100, 100, sttX, endX, sttY, endY, ref trimSttX, ref trimEndX, ref trimSttY, ref trimEndY);
        return (trimSttX, trimEndX, trimSttY, trimEndY);
    }

    [Fact]
    public void CalcTrimXYCentresThePivotAndMergesIntoTheRunningRectangle()
    {
        studio.viewType = SpriteBakingStudio.ViewType.Front;
        // Without symmetry the rectangle passes through unchanged.
        Assert.Equal((20, 60, 10, 30), TrimXY(50, 0, 20, 60, 10, 30));

        studio.symmetricByPivot = true;
        // Symmetric about pivot x 50: the left edge 20 is 30 away, so the right edge grows to 80.
        Assert.Equal((20, 80, 10, 30), TrimXY(50, 0, 20, 60, 10, 30));
        // The right edge 90 is 40 away, so the left edge moves to 10.
        Assert.Equal((10, 90, 10, 30), TrimXY(50, 0, 40, 90, 10, 30));
        // The left edge 0 is 50 away, so mirroring would reach 100; that is clamped to the last
        // index, 99.
        Assert.Equal((0, 99, 10, 30), TrimXY(50, 0, 0, 60, 10, 30));
        // With pivot 20, mirroring the right edge 90 (70 away) would go below 0, so the left edge
        // is clamped to 0 and the right edge stays 90.
        Assert.Equal((0, 90, 10, 30), TrimXY(20, 0, 10, 90, 10, 30));

        studio.viewType = SpriteBakingStudio.ViewType.Top;
        // In top view y is also mirrored about pivot y 30: the bottom edge 10 is 20 away, so the
        // top edge becomes 50.
        Assert.Equal((20, 80, 10, 50), TrimXY(50, 30, 20, 60, 10, 30));
        // The top edge 99 is 69 above the pivot, which would push the bottom edge below zero, so
        // it is clamped to 0.
        Assert.Equal((20, 80, 0, 99), TrimXY(50, 30, 20, 60, 20, 99));

        // A rectangle inside the running one leaves it as it was.
        studio.symmetricByPivot = false;
        int sttX = 30, endX = 40, sttY = 30, endY = 40;
        StudioUtility.CalcTrimXY(studio, 35, 35, 100, 100, 35, 38, 35, 38, ref sttX, ref endX, ref sttY, ref endY);
        Assert.Equal((30, 40, 30, 40), (sttX, endX, sttY, endY));
    }

    [Fact]
    public void TrimCropsInclusively()
    {
        Texture2D tex = Texture(4, 4, (1, 1, Color.white), (2, 3, Color.green));

        // End indices are inclusive, so columns 1 to 2 and rows 1 to 3 give a 2 x 3 result, with
        // pixel (1, 1) moved to (0, 0).
        Texture2D trimmed = StudioUtility.Trim(tex, 1, 2, 1, 3);

        Assert.Equal((2, 3), (trimmed.width, trimmed.height));
        Assert.Equal(Color.white, trimmed.GetPixel(0, 0));
        Assert.Equal(Color.green, trimmed.GetPixel(1, 2));
    }

    [Fact]
    public void SaveTextureWritesAPngAndSaveCoordinateItsText()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Texture2D tex = Texture(3, 2, (0, 0, Color.white), (2, 1, Color.magenta));

        // The files take the given name with .png and .coord added, in the given directory.
        StudioUtility.SaveTexture(dir, "frame", tex);
        StudioUtility.SaveCoordinate(dir, "frame", "12,34");

        ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(dir, "frame.png")), ColorComponents.RedGreenBlueAlpha);
        Assert.Equal((3, 2), (png.Width, png.Height));
        // Rows are stored top first: the texture's bottom row is the PNG's second.
        Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 255, 0, 255, 255, 255, 255, 255, 255, 0, 0, 0, 0, 0, 0, 0, 0 }, png.Data);
        Assert.Equal("12,34", File.ReadAllText(Path.Combine(dir, "frame.coord")));
        // Removes the temporary directory made for this test.
        Directory.Delete(dir, true);
    }
}
