using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The stand-in's scene, RenderTexture.active and FrameSampler's instance are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A scene as the editor holds it: a 1 x 2 x 1 model standing at the origin whose clip grows its
/// scale from 1 to 1.5 over one second, a camera, a light and a studio. Each test gets its own
/// scene; its objects are set inactive afterwards.
/// </summary>
public class StudioScene : IDisposable
{
    private readonly List<GameObject> made = new List<GameObject>();
    protected readonly StudioModel model;
    protected readonly SpriteBakingStudio studio;

    public StudioScene()
    {
        model = Make("Model").AddComponent<StudioModel>();
        model.skinRndr = model.gameObject.AddComponent<SkinnedMeshRenderer>();
        model.skinRndr.localBounds = new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        model.targetAnimClip = new AnimationClip();
        foreach (string axis in new[] { "x", "y", "z" })
        {
            model.targetAnimClip.SetCurve("", typeof(Transform), "localScale." + axis, new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1.5f)));
        }
        studio = Make("Studio").AddComponent<SpriteBakingStudio>();
        studio.targetModel = model;
        studio.targetCamera = Make("Camera").AddComponent<Camera>();
        studio.targetCamera.gameObject.AddComponent<StudioCamera>();
        studio.targetLight = Make("Light").AddComponent<Light>();
        studio.textureResolution = new Vector2(128, 128);
        studio.samplingCount = 5;
        studio.gridRatio = new Vector2(2, 1);
        studio.adjustCameraSize = true;
        studio.adjustTightness = 0.4f;
    }

    protected GameObject Make(string name)
    {
        var o = new GameObject(name);
        made.Add(o);
        return o;
    }

    /// <summary>The editor's gizmo pass over the model and the camera.</summary>
    protected void DrawGizmos()
    {
        model.gameObject.SendMessage("OnDrawGizmos");
        studio.targetCamera.gameObject.SendMessage("OnDrawGizmos");
    }

    /// <summary>Samples as the editor's update loop would; returns how often OnEnd was called.</summary>
    protected int Sample()
    {
        int ended = 0;
        FrameSampler sampler = FrameSampler.GetInstance();
        sampler.OnEnd = () => ended++;
        sampler.SampleFrames(studio);
        for (int i = 0; i < 1000 && sampler.IsSamplingNow(); i++)
        {
            sampler.UpdateState();
        }
        Assert.False(sampler.IsSamplingNow());
        return ended;
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + (expected.x, expected.y, expected.z) + ", got " + (actual.x, actual.y, actual.z));
    }

    public void Dispose()
    {
        made.ForEach(o => o.SetActive(false));
    }
}
