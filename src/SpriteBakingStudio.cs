using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The studio's settings and results: the model, camera and light to bake with, how to view and
/// sample the model, and the frames that FrameSampler produces.
/// </summary>
public class SpriteBakingStudio : MonoBehaviour
{
    public enum ViewType
    {
        Top, Bottom, Front, Rear, Left, Right, Quarter,
    }

    public enum GridType
    {
        Diamond, HorizontalHexagon, VerticalHexagon,
    }

    /// <summary>
    /// One sampled frame: its sprite and the clip time it was taken at.
    /// </summary>
    public class SamplingData
    {
        public Texture2D tex;
        public float time;
    }

    public StudioModel targetModel;

    public Camera targetCamera;

    public Light targetLight;

    public List<FrameUpdater> updaters = new List<FrameUpdater>();

    public Vector2 textureResolution;

    public int samplingCount;

    public bool symmetricByPivot;

    public ViewType viewType;

    public GridType gridType;

    public Vector2 gridRatio;

    public float topViewAngle;

    public bool adjustCameraSize;

    public float adjustTightness;

    public List<SamplingData> smpDataList = new List<SamplingData>();

    public List<int> recommendedFrames = new List<int>();

    public List<int> selectedFrames = new List<int>();
}
