/*
 * Checks StudioUtility's view functions. Each one puts the camera and light together on one side
 * of the model's real center, at twice the bounds' diagonal, aims both back at the model, and can
 * fit the orthographic size to the model. The direction functions turn the model to a fixed
 * heading. The last test records the order in which UpdateModel samples the clip and calls the
 * frame updaters and the customizer.
 */
using System;
using UnityEngine;
using Xunit;

public class StudioUtilityViewTests : StudioScene
{
    [Fact]
    public void FrontViewAimsCameraAndLightAtTheModelAndFitsIt()
    {
        DrawGizmos();

        StudioUtility.ApplyFrontView(studio);

        Transform camera = studio.targetCamera.transform, light = studio.targetLight.transform;
        // The camera sits in front of RealCenter, at twice the diagonal of the model's bounds, and
        // looks back along -Z.
        AssertNear(model.RealCenter + Vector3.forward * (model.GetBounds().size.magnitude * 2), camera.position);
        AssertNear(-Vector3.forward, camera.forward);
        AssertNear(camera.position, light.position);
        AssertNear(camera.forward, light.forward);
        // The model's 2 units of height fill adjustTightness of the camera's height.
        Assert.Equal(1 / studio.adjustTightness, studio.targetCamera.orthographicSize, 3);
    }

    [Fact]
    public void EachViewPlacesCameraAndLightOnItsOwnSide()
    {
        // A model facing +X: RealForward is +X and RealRight is -Z.
        model.forward = StudioModel.Forward.PositiveX;
        DrawGizmos();
        // Fitting is off so that only placement and aim are checked; a topViewAngle of 90 puts the
        // top camera straight above.
        studio.adjustCameraSize = false;
        studio.topViewAngle = 90;
        // Every view expects this same distance.
        float distance = model.GetBounds().size.magnitude * 2;
        var views = new (Action<SpriteBakingStudio> apply, Vector3 side)[]
        {
            (StudioUtility.ApplyTopView, Vector3.up),
            (StudioUtility.ApplyBottomView, -Vector3.up),
            (StudioUtility.ApplyFrontView, Vector3.right),
            (StudioUtility.ApplyRearView, -Vector3.right),
            (StudioUtility.ApplyLeftView, Vector3.forward),
            (StudioUtility.ApplyRightView, -Vector3.forward),
            // A 2:1 grid tilts the camera by asin(1 / 2) = 30 degrees.
            (StudioUtility.ApplyQuarterView, new Vector3(Mathf.Cos(30 * Mathf.Deg2Rad), 0.5f, 0)),
        };
        foreach (var view in views)
        {
            view.apply(studio);

            AssertNear(model.RealCenter + view.side * distance, studio.targetCamera.transform.position);
            // Camera and light share one position, and both look along -side, back at the model.
            AssertNear(-view.side, studio.targetCamera.transform.forward);
            AssertNear(studio.targetCamera.transform.position, studio.targetLight.transform.position);
            AssertNear(-view.side, studio.targetLight.transform.forward);
        }
    }

    [Fact]
    public void FittingGrowsATooSmallCameraAndIsOffBelowATightnessOfOneTenth()
    {
        DrawGizmos();
        studio.targetCamera.orthographicSize = 0.5f;
        StudioUtility.ApplyFrontView(studio);
        // From 0.5 the size grows to 1 / 0.4 = 2.5. That is half the view height, so the 2-unit
        // model fills 0.4 of it.
        Assert.Equal(1 / studio.adjustTightness, studio.targetCamera.orthographicSize, 3);

        // At 0.09, below one tenth, fitting is skipped and the size stays 0.5.
        studio.adjustTightness = 0.09f;
        studio.targetCamera.orthographicSize = 0.5f;
        StudioUtility.ApplyFrontView(studio);
        Assert.Equal(0.5f, studio.targetCamera.orthographicSize);
    }

    [Fact]
    public void DirectionsTurnTheModelAbsolutely()
    {
        DrawGizmos();

        // Applying the same direction twice must give the same heading as once, and the model must
        // stay at the origin.
        StudioUtility.ApplyTopView_Right(studio);
        StudioUtility.ApplyTopView_Right(studio);

        AssertNear(Vector3.right, model.transform.forward);
        AssertNear(new Vector3(), model.transform.position);
    }

    [Fact]
    public void DirectionsCorrectAModelFacingPlusX()
    {
        model.forward = StudioModel.Forward.PositiveX;
        DrawGizmos();

        StudioUtility.ApplyQuarterView_0(studio);

        // The model's own forward, its transform's right, now faces +Z.
        AssertNear(Vector3.forward, model.transform.right);
    }

    /// <summary>
    /// A FrameUpdater that logs its name, the frame and time it received, and the model's y scale
    /// at that moment, so both order and clip state can be checked.
    /// </summary>
    private class Recorder : FrameUpdater
    {
        public StudioModel model;
        public System.Collections.Generic.List<string> log;

        public override void UpdateFrame(int frame, float time)
        {
            log.Add(gameObject.name + " " + frame + " " + time + " " + model.transform.localScale.y);
        }
    }

    [Fact]
    public void UpdateModelSamplesTheClipThenRunsUpdatersThenTheCustomizer()
    {
        var log = new System.Collections.Generic.List<string>();
        Func<string, Recorder> recorder = name =>
        {
            var r = Make(name).AddComponent<Recorder>();
            r.model = model;
            r.log = log;
            return r;
        };
        // The null entry must be skipped without stopping the updater after it.
        studio.updaters.AddRange(new FrameUpdater[] { recorder("first"), null, recorder("second") });
        model.customizer = recorder("customizer");

        StudioUtility.UpdateModel(model, studio.updaters, 3, 0.5f);

        // At time 0.5 the scale curve from 1 to 1.5 gives 1.25, and all three entries see it, so
        // the clip is sampled before any updater runs; the customizer runs last.
        Assert.Equal(new[] { "first 3 0.5 1.25", "second 3 0.5 1.25", "customizer 3 0.5 1.25" }, log);
    }
}
