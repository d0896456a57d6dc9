/*
 * Drives FrameSampler through the StudioScene fixture and checks what it leaves on the studio:
 * evenly spaced sample times, trimmed frames of one shared size, recommended and selected frame
 * indices, the number of live textures, and where quarter-view tiles sit during and after capture.
 * Tests run the gizmo pass first so the model's real center and bottom are set before a view is
 * applied. They then sample through Sample, which calls UpdateState until sampling stops.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FrameSamplerTests : StudioScene
{
    [Fact]
    public void SamplesTheClipIntoTrimmedFramesAndRecommendsTheExtremes()
    {
        DrawGizmos();
        studio.viewType = SpriteBakingStudio.ViewType.Front;
        StudioUtility.ApplyFrontView(studio);
        // Textures are counted before sampling so that the final check can tell how many the
        // sampler left alive.
        int textures = Resources.FindObjectsOfTypeAll<Texture2D>().Length;

        Assert.Equal(1, Sample());

        // With samplingCount 5 and a one-second clip, the expected times step by 0.25 and include
        // both ends of the clip.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, studio.smpDataList.Select(d => d.time));
        Texture2D first = studio.smpDataList[0].tex, last = studio.smpDataList[4].tex;
        Assert.All(studio.smpDataList, d => Assert.Equal((first.width, first.height), (d.tex.width, d.tex.height)));
        // Trimming must cut the 128 x 128 render down in both directions.
        Assert.True(first.width < 128 && first.height < 128);
        // Pixels near the corners of the first and last frames are expected transparent, while the
        // last frame's middle is opaque.
        Assert.Equal(0, first.GetPixel(2, 2).a);
        Assert.Equal(0, last.GetPixel(last.width - 3, last.height - 3).a);
        Assert.Equal(1, last.GetPixel(last.width / 2, last.height / 2).a, 3);
        // The smallest frame and the largest, each once.
        Assert.Equal(new[] { 0, 4 }, studio.recommendedFrames);
        Assert.Equal(studio.recommendedFrames, studio.selectedFrames);
        // Only the sampled frames' textures are left alive.
        Assert.Equal(textures + 5, Resources.FindObjectsOfTypeAll<Texture2D>().Length);
    }

    [Fact]
    public void ASingleFrameSamplesTimeZero()
    {
        DrawGizmos();
        StudioUtility.ApplyFrontView(studio);
        studio.samplingCount = 1;

        Sample();

        // The only sample is expected at the clip's start.
        Assert.Equal(0f, Assert.Single(studio.smpDataList).time);
    }

    [Fact]
    public void AStudioWithoutAModelEndsAtOnce()
    {
        // Without a target model the sampler must still call OnEnd exactly once and leave no
        // sampled data.
        studio.targetModel = null;

        Assert.Equal(1, Sample());
        Assert.Empty(studio.smpDataList);
    }

    [Fact]
    public void QuarterViewMovesTheTilesAwayWhileCapturingAndBack()
    {
        GameObject dia = Make("DiaTile"), hex = Make("HexTile");
        // Only the dia tile gets bounds; the hex tile keeps an empty MeshRenderer.
        dia.AddComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(), new Vector3(2, 0.01f, 2));
        hex.AddComponent<MeshRenderer>();
        DrawGizmos();
        studio.viewType = SpriteBakingStudio.ViewType.Quarter;
        StudioUtility.ApplyQuarterView(studio);
        FrameSampler sampler = FrameSampler.GetInstance();
        sampler.SampleFrames(studio);

        // A single UpdateState after SampleFrames is enough for both tiles to be at the far-off
        // point while capturing.
        sampler.UpdateState();
        AssertNear(new Vector3(10000, 10000, 10000), dia.transform.position);
        AssertNear(new Vector3(10000, 10000, 10000), hex.transform.position);

        Sample();
        // After sampling ends, the dia tile is back at x and z zero and sits lower than the
        // model's RealBottom.
        Vector3 back = dia.transform.position;
        AssertNear(new Vector3(0, back.y, 0), back);
        Assert.True(back.y < model.RealBottom.y);
    }
}
