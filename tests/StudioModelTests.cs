/*
 * Tests StudioModel's shadow placement and the positions and directions it derives during the
 * gizmo pass. The constructor gives every test a flat 4 x 4 shadow mesh and moves the model to (3,
 * 0, 2), so expected points are offset from the origin. Shadow tests run DrawGizmos first so that
 * RealCenter is set before SetShadow places the shadow.
 */
using UnityEngine;
using Xunit;

public class StudioModelTests : StudioScene
{
    private readonly GameObject shadow;

    public StudioModelTests()
    {
        shadow = Make("Shadow");
        shadow.AddComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(), new Vector3(4, 0.01f, 4));
        model.shadow = shadow;
        model.transform.position = new Vector3(3, 0, 2);
    }

    [Fact]
    public void CircleShadowFitsTheModelUnderRealCenter()
    {
        DrawGizmos();
        model.shadowType = StudioModel.ShadowType.Circle;
        model.circleScale = 2;

        model.SetShadow(false);

        AssertNear(new Vector3(3, 0, 2), shadow.transform.position);
        // The model is 1 wide and the shadow 4 wide, so 1 / 4 times circleScale 2 gives 0.5 on x
        // and z, while y stays 1.
        AssertNear(new Vector3(0.5f, 1, 0.5f), shadow.transform.localScale);
        Assert.True(shadow.activeSelf);

        // While running, the shadow keeps its place.
        shadow.transform.position = new Vector3(9, 9, 9);
        // Passing true must leave the shadow where it already is.
        model.SetShadow(true);
        AssertNear(new Vector3(9, 9, 9), shadow.transform.position);
    }

    [Fact]
    public void EllipseShadowGivesTheMajorScaleToTheLongerAxisAndTurns()
    {
        DrawGizmos();
        model.shadowType = StudioModel.ShadowType.Ellipse;
        model.majorScale = 1.5f;
        model.minorScale = 0.5f;
        model.rotateShadow = 30;

        model.skinRndr.localBounds = new Bounds(new Vector3(0, 1, 0), new Vector3(2, 2, 1));
        model.SetShadow(false);
        // The 2 x 1 footprint puts majorScale on x (2 / 4 * 1.5 = 0.75) and minorScale on z (1 / 4
        // * 0.5 = 0.125).
        AssertNear(new Vector3(0.75f, 1, 0.125f), shadow.transform.localScale);
        // A rotateShadow of 30 turns the shadow's forward 30 degrees from +Z toward +X.
        AssertNear(new Vector3(0.5f, 0, Mathf.Cos(30 * Mathf.Deg2Rad)), shadow.transform.forward);

        // Swapping the footprint to 1 x 2 moves the major scale onto z.
        model.skinRndr.localBounds = new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 2));
        model.SetShadow(false);
        AssertNear(new Vector3(0.125f, 1, 0.75f), shadow.transform.localScale);
    }

    [Fact]
    public void NoShadowHidesIt()
    {
        model.shadowType = StudioModel.ShadowType.None;

        model.SetShadow(false);

        Assert.False(shadow.activeSelf);
    }

    [Fact]
    public void GizmoPassFindsTheRealCenterAndDirectionsFromTheSkinnedRenderer()
    {
        // A MeshRenderer with larger bounds is added; the expected points match the 1 x 2 x 1
        // skinned bounds, which shows that the skinned renderer is the one used.
        model.meshRndr = model.gameObject.AddComponent<MeshRenderer>();
        model.meshRndr.localBounds = new Bounds(new Vector3(0, 2, 0), new Vector3(4, 4, 4));

        DrawGizmos();

        AssertNear(new Vector3(3, 0, 2), model.RealBottom);
        AssertNear(new Vector3(3, 1, 2), model.RealCenter);
        AssertNear(Vector3.forward, model.OriForward);
        AssertNear(Vector3.right, model.OriRight);
        AssertNear(Vector3.forward, model.RealForward);
        AssertNear(Vector3.right, model.RealRight);
    }

    [Fact]
    public void GizmoPassOnACentrePivotAndEachForward()
    {
        // With a centre pivot the expected points drop by half the height: RealCenter lands on the
        // transform's position and RealBottom one unit below.
        model.pivot = StudioModel.Pivot.Center;
        // In every case the expected RealRight is the cross product of up and RealForward; for
        // example, up x (+X) gives -Z.
        var cases = new (StudioModel.Forward forward, Vector3 realForward, Vector3 realRight)[]
        {
            (StudioModel.Forward.NegativeZ, -Vector3.forward, -Vector3.right),
            (StudioModel.Forward.PositiveX, Vector3.right, -Vector3.forward),
            (StudioModel.Forward.NegativeX, -Vector3.right, Vector3.forward),
        };
        foreach (var c in cases)
        {
            model.forward = c.forward;
            DrawGizmos();
            AssertNear(c.realForward, model.RealForward);
            AssertNear(c.realRight, model.RealRight);
        }
        AssertNear(new Vector3(3, 0, 2), model.RealCenter);
        AssertNear(new Vector3(3, -1, 2), model.RealBottom);
    }
}
