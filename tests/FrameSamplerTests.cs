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

        Assert.Equal(1, Sample());

        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, studio.smpDataList.Select(d => d.time));
        Texture2D first = studio.smpDataList[0].tex, last = studio.smpDataList[4].tex;
        Assert.All(studio.smpDataList, d => Assert.Equal((first.width, first.height), (d.tex.width, d.tex.height)));
        Assert.True(first.width < 128 && first.height < 128);
        Assert.Equal(0, first.GetPixel(2, 2).a);
        Assert.Equal(0, last.GetPixel(last.width - 3, last.height - 3).a);
        Assert.Equal(1, last.GetPixel(last.width / 2, last.height / 2).a, 3);
        Assert.Contains(0, studio.recommendedFrames);
        Assert.Contains(4, studio.recommendedFrames);
        Assert.Equal(studio.recommendedFrames, studio.selectedFrames);
    }
}
