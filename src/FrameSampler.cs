/*
 * Samples an animation at evenly spaced times and captures each pose as a transparent texture. It
 * then trims and rescales every capture to one shared rectangle and picks recommended frames from
 * the extremes it saw. SampleFrames builds a SimpleStateMachine whose handlers are the On*
 * methods. Each UpdateState call runs one handler, and that handler selects the next state, so a
 * caller must keep calling UpdateState until IsSamplingNow turns false. The handlers share their
 * progress through fields: current frame and time, resolution, pivot, trim rectangle and the
 * min/max trackers.
 */
using UnityEngine;

public class FrameSampler
{
    /// <summary>
    /// Each value names one handler registered in SampleFrames; a normal run goes Initialize, then
    /// BeginFrame, CaptureTexture and EndFrame once per sample, then Finalize, and a caught
    /// exception jumps straight to Finalize.
    /// </summary>
    public enum SamplingState
    {
        Initialize,
        BeginFrame,
        CaptureTexture,
        EndFrame,
        Finalize,
    }
    public delegate void EndDelegate();

    /// <summary>
    /// Running minimum of an int measurement plus the sample index where it was reached; Init seeds
    /// value with int.MaxValue so a real measurement replaces it, and frame -1 means no sample has
    /// been recorded yet.
    /// </summary>
    private struct IntMinAndFrame
    {
        public int value;
        public int frame;

        public void Init()
        {
            value = int.MaxValue;
            frame = -1;
        }
    }

    /// <summary>
    /// Running maximum counterpart, seeded with int.MinValue so the first measurement replaces it.
    /// </summary>
    private struct IntMaxAndFrame
    {
        public int value;
        public int frame;

        public void Init()
        {
            value = int.MinValue;
            frame = -1;
        }
    }

    /// <summary>
    /// Float counterparts for the model's bound sizes; Init seeds them from int.MaxValue and
    /// int.MinValue converted to float, so ordinary sizes replace them on the first sample.
    /// </summary>
    private struct FloatMinAndFrame
    {
        public float value;
        public int frame;

        public void Init()
        {
            value = int.MaxValue;
            frame = -1;
        }
    }

    private struct FloatMaxAndFrame
    {
        public float value;
        public int frame;

        public void Init()
        {
            value = int.MinValue;
            frame = -1;
        }
    }

    /// <summary>
    /// Lazily created shared instance handed out by GetInstance.
    /// </summary>
    private static FrameSampler instance;

    private SpriteBakingStudio studio;
    /// <summary>
    /// Invoked from the finally block of OnFinalize, so it runs for every run that reaches
    /// Finalize, whether finalizing succeeded or threw.
    /// </summary>
    public EndDelegate OnEnd = null;

    /// <summary>
    /// Non-null only while a run is active; OnFinalize sets it to null, which is what IsSamplingNow
    /// reports.
    /// </summary>
    private SimpleStateMachine<SamplingState> stateMachine = null;
    /// <summary>
    /// Index of the sample being produced; the min/max trackers record this value as their frame.
    /// </summary>
    private int currFrame;
    private float currTime;
    private int resolutionX, resolutionY;
    private Color tempCamBgColor;
    private int pivotX, pivotY;
    /// <summary>
    /// Crop rectangle shared by all samples, passed by ref to CalcTrimXY after each capture and
    /// used by TrimAll.
    /// </summary>
    private int trimSttX = int.MaxValue, trimEndX = int.MinValue;
    private int trimSttY = int.MaxValue, trimEndY = int.MinValue;
    /// <summary>
    /// Trackers for the captured sprite's pixel size, its pixel edges and the model's local bounds
    /// size per axis; each frame field feeds SetRecommendFrame in OnFinalize.
    /// </summary>
    private IntMinAndFrame       minWidth   = new IntMinAndFrame();
    private IntMaxAndFrame       maxWidth   = new IntMaxAndFrame();
    private IntMinAndFrame       minHeight  = new IntMinAndFrame();
    private IntMaxAndFrame       maxHeight  = new IntMaxAndFrame();
    private IntMinAndFrame       minX       = new IntMinAndFrame();
    private IntMaxAndFrame       maxX       = new IntMaxAndFrame();
    private IntMinAndFrame       minY       = new IntMinAndFrame();
    private IntMaxAndFrame       maxY       = new IntMaxAndFrame();
    private FloatMinAndFrame     minXBound  = new FloatMinAndFrame();
    private FloatMaxAndFrame     maxXBound  = new FloatMaxAndFrame();
    private FloatMinAndFrame     minYBound  = new FloatMinAndFrame();
    private FloatMaxAndFrame     maxYBound  = new FloatMaxAndFrame();
    private FloatMinAndFrame     minZBound  = new FloatMinAndFrame();
    private FloatMaxAndFrame     maxZBound  = new FloatMaxAndFrame();

    //----------------
    public static FrameSampler GetInstance()
    {
        if (instance == null) instance = new FrameSampler();
        return instance;
    }

    //----------------
    public bool IsSamplingNow()
    {
        return (stateMachine != null);
    }

    //----------------
    public void SampleFrames(SpriteBakingStudio studio)
    {
        // Calling this during an active run replaces the machine, so the earlier run never reaches
        // OnFinalize.
        this.studio = studio;

        // ステートマシンの生成と初期化
        stateMachine = new SimpleStateMachine<SamplingState>();
        stateMachine.AddState(SamplingState.Initialize, OnInitialize);
        stateMachine.AddState(SamplingState.BeginFrame, OnBeginFrame);
        stateMachine.AddState(SamplingState.CaptureTexture, OnCaptureTexture);
        stateMachine.AddState(SamplingState.EndFrame, OnEndFrame);
        stateMachine.AddState(SamplingState.Finalize, OnFinalize);
        // Only selects the first state; OnInitialize runs on the next UpdateState call, not here.
        stateMachine.ChangeState(SamplingState.Initialize);
    }

    //----------------
    public void UpdateState()
    {
        if (stateMachine != null)
        {
            stateMachine.Update();
        }
    }

    //----------------
    public void OnInitialize()
    {
        try
        {
            // モデルの更新
            StudioUtility.UpdateModel(studio.targetModel, studio.updaters, 0, 0.0f);

            // フレームと時間の初期化
            currFrame = 0;
            currTime = 0.0f;

            // テクスチャ解像度の取得
            resolutionX = (int)studio.textureResolution.x;
            resolutionY = (int)studio.textureResolution.y;

            // テクスチャの生成
            studio.targetCamera.targetTexture = new RenderTexture(resolutionX, resolutionY, 24, RenderTextureFormat.ARGB32);

            // A solid clear colour is needed because OnCaptureTexture renders each pose once over
            // black and once over white via backgroundColor.
            studio.targetCamera.clearFlags = CameraClearFlags.Color;

            // カメラの背景色を一時保存
            tempCamBgColor = studio.targetCamera.backgroundColor;

            // 画面上のピボット位置を算出
            if (studio.viewType == SpriteBakingStudio.ViewType.Quarter)
            {
                // In Quarter view the objects named DiaTile and HexTile, where found, are moved to
                // a far-off position before capture; OnFinalize later calls StudioUtility.SetTile.
                GameObject tileDia = GameObject.Find("DiaTile");
                if (tileDia != null)
                {
                    tileDia.transform.position = new Vector3(10000.0f, 10000.0f, 10000.0f);
                }
                GameObject tileHex = GameObject.Find("HexTile");
                if (tileHex != null)
                {
                    tileHex.transform.position = new Vector3(10000.0f, 10000.0f, 10000.0f);
                }
            }
            // The model's RealBottom projected to screen pixels becomes the pivot; the int casts
            // truncate, so 12.9 becomes 12.
            Vector3 pivotPos = studio.targetCamera.WorldToScreenPoint(studio.targetModel.RealBottom);

            // ピボット位置の初期化
            pivotX = (int)pivotPos.x;
            pivotY = (int)pivotPos.y;

            // トリミング位置の初期化
            trimSttX = int.MaxValue;
            trimEndX = int.MinValue;
            trimSttY = int.MaxValue;
            trimEndY = int.MinValue;

            // 最小値と最大値の初期化
            minWidth.Init();
            maxWidth.Init();
            minHeight.Init();
            maxHeight.Init();
            minX.Init();
            maxX.Init();
            minY.Init();
            maxY.Init();
            minXBound.Init();
            maxXBound.Init();
            minYBound.Init();
            maxYBound.Init();
            minZBound.Init();
            maxZBound.Init();

            // ステートの遷移
            studio.smpDataList.Clear();
            // These lists, with smpDataList, are emptied only after every setup step above
            // succeeded; a null reference earlier jumps to Finalize with the previous run's
            // contents still in place.
            studio.recommendedFrames.Clear();
            studio.selectedFrames.Clear();
            stateMachine.ChangeState(SamplingState.BeginFrame);
        }
        catch (System.NullReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
        catch (UnassignedReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
    }

    //----------------
    public void OnBeginFrame()
    {
        // Poses the model for the current sample; an IndexOutOfRangeException, like missing
        // references, ends the run through Finalize.
        try
        {
            // 時間の算出
            float rate = 0.0f;
            if (currFrame > 0 && currFrame < studio.samplingCount)
            {
                // Frames 0..samplingCount-1 map evenly onto 0..1; frame 0, and a single frame,
                // keep rate 0. With samplingCount 5 the rates are 0, 0.25, 0.5, 0.75 and 1.
                rate = (float)currFrame / (studio.samplingCount - 1);
            }
            // The last sample lands on the clip's full length, so a 2-second clip with
            // samplingCount 5 is sampled at 0, 0.5, 1, 1.5 and 2 seconds.
            currTime = studio.targetModel.targetAnimClip.length * rate;

            // フレームと時間を指定してモデルを更新
            StudioUtility.UpdateModel(studio.targetModel, studio.updaters, currFrame, currTime);

            // 影の有効化
            studio.targetModel.SetShadow(true);
    
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.CaptureTexture);
        }
        catch (System.NullReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
        catch (UnassignedReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
        catch (System.IndexOutOfRangeException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
    }

    //----------------
    public void OnCaptureTexture()
    {
        try
        {
            // キャプチャー
            var rect = new Rect(0.0f, 0.0f, resolutionX, resolutionY);

            // 黒背景でキャプチャー
            studio.targetCamera.backgroundColor = Color.black;
            // The same pose is rendered over black and over white so that ExtractTexture can
            // derive transparency from the two images; ReadPixels copies from
            // RenderTexture.active, hence it is set after each Render.
            studio.targetCamera.Render();
            RenderTexture.active = studio.targetCamera.targetTexture;
            var texBlack = new Texture2D(resolutionX, resolutionY, TextureFormat.RGB24, false);
            texBlack.ReadPixels(rect, 0, 0);
            texBlack.Apply();

            // 白背景でキャプチャー
            studio.targetCamera.backgroundColor = Color.white;
            studio.targetCamera.Render();
            RenderTexture.active = studio.targetCamera.targetTexture;
            var texWhite = new Texture2D(resolutionX, resolutionY, TextureFormat.RGB24, false);
            texWhite.ReadPixels(rect, 0, 0);
            texWhite.Apply();

            // 黒背景と白背景でキャプチャーした画像から透過テクスチャを抽出
            var texAlpha = StudioUtility.ExtractTexture(texBlack, texWhite, resolutionX, resolutionY);
            // The two opaque captures are destroyed once the transparent texture exists; only
            // texAlpha is kept, held by the new sample record.
            Object.DestroyImmediate(texBlack);
            Object.DestroyImmediate(texWhite);

            // サンプリングテクスチャの作成
            var sampling = new SpriteBakingStudio.SamplingData();
            sampling.tex = texAlpha;
            sampling.time = currTime;
            // One entry is added per sample in order after the list was cleared, so an entry's
            // index equals its currFrame.
            studio.smpDataList.Add(sampling);

            // 各画像から境界を算出
            int left, right, bottom, top;
            StudioUtility.CalcTextureBound(texAlpha, out left, out right, out bottom, out top);

            // トリミング計算
            StudioUtility.CalcTrimXY(studio, pivotX, pivotY, resolutionX, resolutionY, left, right, bottom, top, ref trimSttX, ref trimEndX, ref trimSttY, ref trimEndY);

            // サイズと位置で最小・最大フレームの算出
            int spriteWidth = right - left + 1;
            // Edges are inclusive, so left 10 and right 19 give a width of 10 pixels.
            int spriteHeight = top - bottom + 1;
            // Ties keep the earliest sample, because a tracker is replaced only by a strictly
            // smaller or larger value.
            GetMinFrame(ref minWidth, spriteWidth);
            GetMaxFrame(ref maxWidth, spriteWidth);
            GetMinFrame(ref minHeight, spriteHeight);
            GetMaxFrame(ref maxHeight, spriteHeight);
            // These track where the sprite sits on screen, not its size. The min uses left/bottom,
            // and the max uses right/top.
            GetMinFrame(ref minX, left);
            GetMaxFrame(ref maxX, right);
            GetMinFrame(ref minY, bottom);
            GetMaxFrame(ref maxY, top);
            // These sizes come from the model's local bounds rather than from the captured image.
            Bounds localBounds = studio.targetModel.GetLocalBounds();
            GetMinFrame(ref minXBound, localBounds.size.x);
            GetMaxFrame(ref maxXBound, localBounds.size.x);
            GetMinFrame(ref minYBound, localBounds.size.y);
            GetMaxFrame(ref maxYBound, localBounds.size.y);
            GetMinFrame(ref minZBound, localBounds.size.z);
            GetMaxFrame(ref maxZBound, localBounds.size.z);

            // ステートの遷移
            stateMachine.ChangeState(SamplingState.EndFrame);
        }
        catch (System.NullReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
        catch (UnassignedReferenceException)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
    }

    //----------------
    public void OnEndFrame()
    {
        // currFrame always advances here, and the loop ends once samplingCount samples are taken;
        // a samplingCount of 0 or 1 still produces one capture, because the check comes after the
        // first capture.
        currFrame++;

        if (currFrame < studio.samplingCount)
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.BeginFrame);
        }
        else
        {
            // ステートの遷移
            stateMachine.ChangeState(SamplingState.Finalize);
        }
    }

    //----------------
    public void OnFinalize()
    {
        // This runs both after a normal run and after a failure, so steps may meet partly set-up
        // state; a caught exception ends finalizing early, yet the finally block still calls
        // OnEnd.
        try
        {
            // ステートマシンの破棄
            stateMachine = null;

            // アニメーションタイルの表示
            StudioUtility.SetTile(studio);

            // モデルを先頭フレームに戻す
            StudioUtility.UpdateModel(studio.targetModel, studio.updaters, 0, 0.0f);

            // RenderTexture の設定を解除する
            RenderTexture renderTex = studio.targetCamera.targetTexture;
            // The render texture is detached from the camera and from RenderTexture.active before
            // it is destroyed.
            studio.targetCamera.targetTexture = null;

            // カメラの背景色を元に戻す
            studio.targetCamera.backgroundColor = tempCamBgColor;

            // RenderTexture の設定を解除する
            RenderTexture.active = null;
            Object.DestroyImmediate(renderTex);

            // トリミングを実行
            TrimAll();

            // トリミング画像の最小値と最大値でおすすめフレームを設定
            SetRecommendFrame(minWidth.frame);
            // SetRecommendFrame skips duplicates, so a sample that is extreme in several measures
            // is listed once, in the order the measures are visited here.
            SetRecommendFrame(maxWidth.frame);
            SetRecommendFrame(minHeight.frame);
            SetRecommendFrame(maxHeight.frame);

            // オリジナル画像の最小値と最大値でおすすめフレームを設定
            SetRecommendFrame(minX.frame);
            // If no capture was recorded, a tracker's frame is still -1, and that value is added
            // like any other.
            SetRecommendFrame(maxX.frame);
            SetRecommendFrame(minY.frame);
            SetRecommendFrame(maxY.frame);

            // 矩形の最小値と最大値でおすすめフレームを設定
            SetRecommendFrame(minXBound.frame);
            SetRecommendFrame(maxXBound.frame);
            SetRecommendFrame(minYBound.frame);
            SetRecommendFrame(maxYBound.frame);
            SetRecommendFrame(minZBound.frame);
            SetRecommendFrame(maxZBound.frame);

            // おすすめフレームを選択フレームに登録
            foreach (int frame in studio.recommendedFrames)
            {
                // Every recommended frame starts out selected; selectedFrames was cleared in
                // OnInitialize, so it holds only these.
                studio.selectedFrames.Add(frame);
            }
        }
        catch (System.NullReferenceException)
        {
            return;
        }
        catch (UnassignedReferenceException)
        {
            return;
        }
        catch (System.IndexOutOfRangeException)
        {
            return;
        }
        finally
        {
            // コールバック呼び出し
            if (OnEnd != null)
            {
                OnEnd();
            }
        }
    }

    //----------------
    private void GetMinFrame(ref IntMinAndFrame min, int newValue)
    {
        // The struct is passed by ref so value and frame change on the field itself, not on a
        // copy; the other three overloads follow the same pattern.
        if (min.value > newValue)
        {
            min.value = newValue;
            min.frame = currFrame;
        }
    }

    //----------------
    private void GetMaxFrame(ref IntMaxAndFrame max, int newValue)
    {
        if (max.value < newValue)
        {
            max.value = newValue;
            max.frame = currFrame;
        }
    }

    //----------------
    private void GetMinFrame(ref FloatMinAndFrame min, float newValue)
    {
        if (min.value > newValue)
        {
            min.value = newValue;
            min.frame = currFrame;
        }
    }

    //----------------
    private void GetMaxFrame(ref FloatMaxAndFrame max, float newValue)
    {
        if (max.value < newValue)
        {
            max.value = newValue;
            max.frame = currFrame;
        }
    }

    //----------------
    private void TrimAll()
    {
        try
        {
            // トリミング位置に余白を作る
            int margin = 5;
            // Each edge widens by 5 pixels only if it stays inside the texture: trimSttX 12
            // becomes 7, 3 stays 3, and with resolutionX 256 an end of 252 stays 252.
            if (trimSttX - margin >= 0)
            {
                trimSttX -= margin;
            }
            if (trimEndX + margin < resolutionX)
            {
                trimEndX += margin;
            }
            if (trimSttY - margin >= 0)
            {
                trimSttY -= margin;
            }
            if (trimEndY + margin < resolutionY)
            {
                trimEndY += margin;
            }

            // 新しいサイズを算出
            int trimResolutionX = trimEndX - trimSttX + 1;
            int trimResolutionY = trimEndY - trimSttY + 1;

            // トリミング処理
            for (int i = 0; i < studio.smpDataList.Count; i++)
            {
                var sampling = studio.smpDataList[i];

                // トリミングしたデータ
                var trimTex = new Texture2D(trimResolutionX, trimResolutionY, TextureFormat.ARGB32, false);

                // Copies from the shared crop rectangle, inclusive at both ends, so trimSttX 7 to
                // trimEndX 106 gives 100 columns; every sample uses the same rectangle, so all
                // results share one size.
                for (int py = 0; py < trimResolutionY; py++)
                {
                    for (int px = 0; px < trimResolutionX; px++)
                    {
                        var col = sampling.tex.GetPixel(trimSttX + px, trimSttY + py);
                        trimTex.SetPixel(px, py, col);
                    }
                }

                // スケーリング
                Object.DestroyImmediate(sampling.tex);
                // The original capture is destroyed and replaced by the texture ScaleTexture
                // returns, and the intermediate trimTex is destroyed afterwards.
                sampling.tex = ScaleTexture(trimTex, trimResolutionX, trimResolutionY);
                Object.DestroyImmediate(trimTex);
            }
        }
        catch (System.NullReferenceException e)
        {
            // These exceptions propagate to OnFinalize's handlers, which then return before any
            // recommended frames are set.
            throw e;
        }
        catch (UnassignedReferenceException e)
        {
            throw e;
        }
    }

    // テクスチャのスケーリング
    private Texture2D ScaleTexture(Texture2D source, int destWidth, int destHeight)
    {
        Texture2D scaledTex = new Texture2D(destWidth, destHeight, source.format, true);
        Color[] pixels = scaledTex.GetPixels(0);
        float xFactor = 1.0f / destWidth;
        float yFactor = 1.0f / destHeight;
        for (int i = 0; i < pixels.Length; i++)
        {
            // Pixel index i is row-major, x = i % destWidth and y = floor(i / destWidth), each
            // scaled to 0..1 for GetPixelBilinear; with destWidth 4, i 6 samples u 0.5 and v
            // 1/destHeight.
            pixels[i] = source.GetPixelBilinear(xFactor * ((float)i % destWidth), yFactor * Mathf.Floor(i / destWidth));
        }
        scaledTex.SetPixels(pixels, 0);
        scaledTex.Apply();

        return scaledTex;
    }

    //----------------
    private void SetRecommendFrame(int newFrame)
    {
        // A linear duplicate check keeps recommendedFrames an ordered list of distinct sample
        // indices.
        foreach (int frame in studio.recommendedFrames)
        {
            // 追加済み
            if (frame == newFrame)
            {
                return;
            }
        }

        // リストに追加
        studio.recommendedFrames.Add(newFrame);
    }
};
