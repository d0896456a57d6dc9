using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Does the Unity editor's part on the stand-in: builds a scene, runs the gizmo pass, applies a
/// view, samples the model's clip and saves the selected frames.
/// Usage: dotnet run --project example -- OUTDIR [VIEW] [COUNT]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- OUTDIR [Top|Bottom|Front|Rear|Left|Right|Quarter] [COUNT]");
            return 1;
        }
        string outDir = args[0];
        var view = args.Length > 1 ? Enum.Parse<SpriteBakingStudio.ViewType>(args[1], true) : SpriteBakingStudio.ViewType.Quarter;
        int count = args.Length > 2 ? int.Parse(args[2]) : 8;

        // The scene: a 1 x 2 x 1 model standing at the origin, whose clip squashes it over one
        // second, with a shadow, the two grid tiles, a camera, a light and the studio.
        var modelObject = new GameObject("Model");
        var model = modelObject.AddComponent<StudioModel>();
        model.pivot = StudioModel.Pivot.Bottom;
        model.skinRndr = modelObject.AddComponent<SkinnedMeshRenderer>();
        model.skinRndr.localBounds = new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        model.targetAnimClip = new AnimationClip();
        model.targetAnimClip.SetCurve("", typeof(Transform), "localScale.x", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1.2f)));
        model.targetAnimClip.SetCurve("", typeof(Transform), "localScale.y", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.6f)));
        model.targetAnimClip.SetCurve("", typeof(Transform), "localScale.z", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1.2f)));
        model.shadow = MakeFlat("Shadow", 1);
        MakeFlat("DiaTile", 2);
        MakeFlat("HexTile", 2);

        var studio = new GameObject("Studio").AddComponent<SpriteBakingStudio>();
        studio.targetModel = model;
        studio.targetCamera = new GameObject("Camera").AddComponent<Camera>();
        studio.targetCamera.gameObject.AddComponent<StudioCamera>();
        studio.targetLight = new GameObject("Light").AddComponent<Light>();
        studio.textureResolution = new Vector2(256, 256);
        studio.samplingCount = count;
        studio.gridType = SpriteBakingStudio.GridType.Diamond;
        studio.gridRatio = new Vector2(2, 1);
        studio.topViewAngle = 60;
        studio.adjustCameraSize = true;
        studio.adjustTightness = 0.5f;

        // The editor's gizmo pass.
        modelObject.SendMessage("OnDrawGizmos");
        studio.targetCamera.gameObject.SendMessage("OnDrawGizmos");

        // The view.
        studio.viewType = view;
        switch (view)
        {
            case SpriteBakingStudio.ViewType.Top: StudioUtility.ApplyTopView(studio); break;
            case SpriteBakingStudio.ViewType.Bottom: StudioUtility.ApplyBottomView(studio); break;
            case SpriteBakingStudio.ViewType.Front: StudioUtility.ApplyFrontView(studio); break;
            case SpriteBakingStudio.ViewType.Rear: StudioUtility.ApplyRearView(studio); break;
            case SpriteBakingStudio.ViewType.Left: StudioUtility.ApplyLeftView(studio); break;
            case SpriteBakingStudio.ViewType.Right: StudioUtility.ApplyRightView(studio); break;
            default: StudioUtility.ApplyQuarterView(studio); break;
        }
        StudioUtility.SetTile(studio);
        model.SetShadow(false);

        // Sampling, pumped as the editor's update loop would.
        FrameSampler sampler = FrameSampler.GetInstance();
        sampler.OnEnd = () => Console.WriteLine("sampled {0} frames", studio.smpDataList.Count);
        sampler.SampleFrames(studio);
        while (sampler.IsSamplingNow())
        {
            sampler.UpdateState();
        }

        Directory.CreateDirectory(outDir);
        foreach (int frame in studio.selectedFrames)
        {
            var data = studio.smpDataList[frame];
            string name = string.Format("{0}_{1:D3}", view, frame);
            StudioUtility.SaveTexture(outDir, name, data.tex);
            Console.WriteLine("{0}: frame {1}, time {2:F3}, {3} x {4} px", Path.Combine(outDir, name + ".png"), frame, data.time, data.tex.width, data.tex.height);
        }
        Console.WriteLine("recommended frames: {0}", string.Join(", ", studio.recommendedFrames));
        return 0;
    }

    /// <summary>A flat square object of the given width with a mesh renderer.</summary>
    private static GameObject MakeFlat(string name, float width)
    {
        var flat = new GameObject(name);
        flat.AddComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(), new Vector3(width, 0.01f, width));
        return flat;
    }
}
