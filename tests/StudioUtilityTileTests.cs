/*
 * Checks StudioUtility.SetTile, which in quarter view lays the tile matching the grid type under
 * the model and sends the other tile to a far-off point. The fixture gives both tiles the same 2 x
 * 0.01 x 2 bounds, puts the model at (3, 0, 2) and runs the gizmo pass so the model's real bottom
 * is known before any tile is placed.
 */
using UnityEngine;
using Xunit;

public class StudioUtilityTileTests : StudioScene
{
    private static readonly Vector3 away = new Vector3(10000, 10000, 10000);
    private readonly GameObject dia, hex;

    public StudioUtilityTileTests()
    {
        dia = Tile("DiaTile");
        hex = Tile("HexTile");
        model.transform.position = new Vector3(3, 0, 2);
        DrawGizmos();
        studio.viewType = SpriteBakingStudio.ViewType.Quarter;
    }

    private GameObject Tile(string name)
    {
        GameObject tile = Make(name);
        tile.AddComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(), new Vector3(2, 0.01f, 2));
        return tile;
    }

    [Fact]
    public void DiamondLaysTheDiaTileUnderTheModel()
    {
        studio.gridType = SpriteBakingStudio.GridType.Diamond;

        StudioUtility.SetTile(studio);

        // The tile is expected at the model's x and z, slightly below its bottom at y 0.
        AssertNear(new Vector3(3, -0.01f, 2), dia.transform.position);
        // The model is 1 wide; a 2-wide diamond tile measures 2 / sqrt(2).
        AssertNear(new Vector3(Mathf.Sqrt(2) / 2, 1, Mathf.Sqrt(2) / 2), dia.transform.localScale);
        // The unused hex tile goes to the far-off point.
        AssertNear(away, hex.transform.position);
    }

    [Fact]
    public void HexagonsLayTheHexTileAndTheVerticalOneIsTurned()
    {
        studio.gridType = SpriteBakingStudio.GridType.HorizontalHexagon;
        StudioUtility.SetTile(studio);

        AssertNear(new Vector3(3, -0.01f, 2), hex.transform.position);
        // A 2-wide hexagon tile measures 2 * sqrt(3) / 2.
        AssertNear(new Vector3(1 / Mathf.Sqrt(3), 1, 1 / Mathf.Sqrt(3)), hex.transform.localScale);
        // The horizontal hexagon keeps forward as +Z; the vertical one is expected to face +X.
        AssertNear(Vector3.forward, hex.transform.forward);
        AssertNear(away, dia.transform.position);

        studio.gridType = SpriteBakingStudio.GridType.VerticalHexagon;
        StudioUtility.SetTile(studio);

        AssertNear(new Vector3(3, -0.01f, 2), hex.transform.position);
        AssertNear(Vector3.right, hex.transform.forward);
    }

    [Fact]
    public void OtherViewsMoveBothTilesAwayAndMissingPartsLeaveThem()
    {
        studio.viewType = SpriteBakingStudio.ViewType.Front;
        // Front view uses neither tile.
        StudioUtility.SetTile(studio);
        AssertNear(away, dia.transform.position);
        AssertNear(away, hex.transform.position);

        studio.viewType = SpriteBakingStudio.ViewType.Quarter;
        SkinnedMeshRenderer skin = model.skinRndr;
        // Without the skinned renderer, no tile is laid.
        model.skinRndr = null;
        StudioUtility.SetTile(studio);
        AssertNear(away, dia.transform.position);

        model.skinRndr = skin;
        // Deactivating the hex tile also leaves the dia tile at the far-off point.
        hex.SetActive(false);
        StudioUtility.SetTile(studio);
        AssertNear(away, dia.transform.position);
    }
}
