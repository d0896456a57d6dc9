/*
 * Checks that the camera's gizmo pass switches a perspective camera to orthographic.
 */
using Xunit;

public class StudioCameraTests : StudioScene
{
    [Fact]
    public void GizmoPassMakesTheCameraOrthographic()
    {
        studio.targetCamera.orthographic = false;

        DrawGizmos();

        Assert.True(studio.targetCamera.orthographic);
    }
}
