/*
 * Static helpers that stage a target model for sprite capture and then post-process the captured
 * images. The camera and light are always placed together on one point, at twice the diagonal of
 * the model's bounds from RealCenter in some direction. RotateCamera then aims both at the model
 * and can rescale the orthographic size through AdjustCamera. The directional variants only reset
 * and turn the model about its center through RotateAnimator, so they depend on a camera already
 * placed by the matching view method. Frames are posed with UpdateModel, and alpha is rebuilt from
 * black and white renders by ExtractTexture. CalcTextureBound, CalcTrimXY and Trim then crop the
 * images, and SaveTexture or SaveCoordinate write them to disk.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds no fields, so all shared state lives on the SpriteBakingStudio and StudioModel objects
/// passed in, and every call reads and writes their transforms directly.
/// </summary>
public class StudioUtility
{
    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView(SpriteBakingStudio studio)
    {
        try
        {
            // Twice the bounds diagonal keeps the camera outside the model from any direction;
            // bounds of size (1, 2, 2) have magnitude 3, so the distance is 6.
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // The direction is a unit vector in the Y-Z plane, tilted up by topViewAngle from the
            // -Z axis: 90 degrees gives (0, 1, 0), straight overhead, and 30 degrees gives (0,
            // 0.5, -0.866), above and in front.
            Vector3 direction = new Vector3(0, Mathf.Sin(studio.topViewAngle * Mathf.Deg2Rad), -Mathf.Cos(studio.topViewAngle * Mathf.Deg2Rad));
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + direction.normalized * distance;
            // The light sits exactly where the camera is, so the model is lit from the viewing
            // direction.
            studio.targetLight.transform.position = studio.targetModel.RealCenter + direction.normalized * distance;
            // Has to run after both positions are set, because RotateCamera aims from the camera's
            // current position.
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_Up(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 0);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_UpRight(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 45);
    }


    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_Right(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 90);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_DownRight(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 135);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_Down(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 180);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_DownLeft(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 225);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_Left(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 270);
    }

    /// <summary>
    /// 最小限の処理で上から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyTopView_UpLeft(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 315);
    }

    /// <summary>
    /// 最小限の処理で下から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyBottomView(SpriteBakingStudio studio)
    {
        try
        {
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // Puts the camera straight below the model's center on the world Y axis; with distance
            // 6 the camera sits at RealCenter minus (0, 6, 0).
            studio.targetCamera.transform.position = studio.targetModel.RealCenter - Vector3.up * distance;
            studio.targetLight.transform.position = studio.targetModel.RealCenter - Vector3.up * distance;
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }


    /// <summary>
    /// 最小限の処理で下から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyBottomView_Up(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 180);
    }

    /// <summary>
    /// 最小限の処理で正面から見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyFrontView(SpriteBakingStudio studio)
    {
        try
        {
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // Uses the model's own RealForward rather than world Z, so the camera follows however
            // the model is oriented.
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealForward * distance;
            studio.targetLight.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealForward * distance;
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// 最小限の処理で後ろから見たモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyRearView(SpriteBakingStudio studio)
    {
        try
        {
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // Negating RealForward puts the camera on the far side of the model, the same distance
            // away as the front view.
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + -studio.targetModel.RealForward * distance;
            studio.targetLight.transform.position = studio.targetModel.RealCenter + -studio.targetModel.RealForward * distance;
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// 최소한의 처리로 왼쪽을보고있는 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyLeftView(SpriteBakingStudio studio)
    {
        try
        {
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // Negative RealRight places the camera on the model's left side.
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + -studio.targetModel.RealRight * distance;
            studio.targetLight.transform.position = studio.targetModel.RealCenter + -studio.targetModel.RealRight * distance;
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }
    
    /// <summary>
    /// 최소한의 처리로 오른쪽을보고있는 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyRightView(SpriteBakingStudio studio)
    {
        try
        {
            float distance = studio.targetModel.GetBounds().size.magnitude * 2;
            // Positive RealRight places the camera on the model's right side, mirroring the left
            // view.
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealRight * distance;
            studio.targetLight.transform.position = studio.targetModel.RealCenter + studio.targetModel.RealRight * distance;
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView(SpriteBakingStudio studio)
    {
        try
        {
            // Starts the camera and light level with the center on world +X; the next steps raise
            // them to the grid's elevation angle.
            Vector3 direction = Vector3.right * (studio.targetModel.GetBounds().size.magnitude * 2);
            studio.targetCamera.transform.position = studio.targetModel.RealCenter + direction;
            studio.targetLight.transform.position = studio.targetModel.RealCenter + direction;
            // A horizontal square seen from elevation theta is squashed vertically by sin(theta),
            // so this angle makes a grid cell appear at the gridRatio proportions. A ratio of (2,
            // 1) gives asin(0.5) = 30 degrees. If gridRatio.y exceeds gridRatio.x, Mathf.Asin
            // returns NaN.
            float angle = Mathf.Asin(studio.gridRatio.y / studio.gridRatio.x) * Mathf.Rad2Deg;
            // Rotating about world Z through the model's center moves the point (d, 0, 0) to
            // (d·cos, d·sin, 0), lifting the camera by the angle while keeping its distance.
            studio.targetCamera.transform.RotateAround(studio.targetModel.RealCenter, Vector3.forward, angle);
            // The light gets the same rotation so it stays on the camera's position.
            studio.targetLight.transform.RotateAround(studio.targetModel.RealCenter, Vector3.forward, angle);
            // Aiming happens last, after the orbit, so the camera looks back at the center from
            // its final spot.
            RotateCamera(studio);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_45(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -45);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_135(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -135);
    }

    /// <summary>
    /// 최소한의 처리로 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_225(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -225);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_315(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -315);
    }
    
    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_30(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -30);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_90(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -90);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_150(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -150);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_210(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -210);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_270(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -270);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_330(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -330);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_0(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, 0);
    }

    /// <summary>
    /// 최소한의 처리로 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_60(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -60);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_120(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -120);
    }

    /// <summary>
    /// 최소한의 처리로 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_180(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -180);
    }

    /// <summary>
    /// 최소한의 처리로 모델의 자세까지 회전 (프레임 기준이 항상 정면을 바라 보도록)
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_240(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -240);
    }

    /// <summary>
    /// 最小限の処理でモデルの姿勢まで回転（フレーム基準が常に正面になるように）
    /// </summary>
    /// <param name="studio"></param>
    public static void ApplyQuarterView_300(SpriteBakingStudio studio)
    {
        // Animatorのオブジェクトを回転
        RotateAnimator(studio, -300);
    }

    /// <summary>
    /// カメラ、ライトを回転
    /// </summary>
    /// <param name="studio"></param>
    private static void RotateCamera(SpriteBakingStudio studio)
    {
        try
        {
            // Points from the camera to the model's center, so callers must set the camera
            // position before calling this.
            Vector3 dir = studio.targetModel.RealCenter - studio.targetCamera.transform.position;
            // LookRotation uses world up by default, which keeps the frame's vertical axis upright
            // for every view except ones looking straight along Y.
            studio.targetCamera.transform.rotation = Quaternion.LookRotation(dir.normalized);
            studio.targetLight.transform.rotation = Quaternion.LookRotation(dir.normalized);

            // When adjustCameraSize is off, the orthographic size is left as it was.
            if (studio.adjustCameraSize)
            {
                // カメラのサイズ（距離）調整
                Vector3 min = studio.targetCamera.WorldToScreenPoint(studio.targetModel.GetBounds().min);
                // Only the two opposite corners of the bounds are projected, so the measured
                // extent is the screen span between these two points.
                Vector3 max = studio.targetCamera.WorldToScreenPoint(studio.targetModel.GetBounds().max);
                float px_maxX = Mathf.Max(max.x, min.x);
                float px_minX = Mathf.Min(max.x, min.x);
                float px_maxY = Mathf.Max(max.y, min.y);
                // Depending on the view, either corner can land to the left or above the other, so
                // min and max are taken per axis.
                float px_minY = Mathf.Min(max.y, min.y);
                float px_width = px_maxX - px_minX;
                // Both values are in pixels, the same units as the camera's pixelWidth and
                // pixelHeight used in AdjustCamera.
                float px_height = px_maxY - px_minY;

                // Passes the extents measured under the current orthographic size; AdjustCamera
                // makes a single proportional correction from them.
                AdjustCamera(studio.targetCamera, studio.adjustTightness, px_width, px_height);
            }
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// カメラのサイズ（距離）調整
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="modelScreenWidth"></param>
    /// <param name="modelScreenHeight"></param>
    private static void AdjustCamera(Camera camera, float tightness, float modelScreenWidth, float modelScreenHeight)
    {
        try
        {
            // A tightness below 0.1 turns the adjustment off altogether.
            if (tightness < 0.1f)
            {
                return;
            }

            float cameraScreenWidth = camera.pixelWidth * tightness;
            // The target area is a fraction of the camera's pixels: a 512 by 512 view at tightness
            // 0.8 allows 409.6 pixels on each axis.
            float cameraScreenHeight = camera.pixelHeight * tightness;

            // モデルがカメラからはみ出たら、オルソカメラのサイズを調整
            if (modelScreenWidth > cameraScreenWidth || modelScreenHeight > cameraScreenHeight)
            {
                // This branch runs if either axis overflows, even when the other axis is smaller
                // than the target area.
                float xRatio = modelScreenWidth / cameraScreenWidth;
                float yRatio = modelScreenHeight / cameraScreenHeight;
                float max = Mathf.Max(xRatio, yRatio);
                // Screen size scales inversely with orthographicSize, so multiplying by the larger
                // ratio makes the overflowing axis just fit. A 600 by 300 model against 409.6
                // gives ratios 1.465 and 0.732, and the size is multiplied by 1.465.
                camera.orthographicSize *= max;
                return;
            }

            // モデルがカメラより小さかったら、オルソカメラのサイズを調整
            if (modelScreenWidth < cameraScreenWidth && modelScreenHeight < cameraScreenHeight)
            {
                float xRatio = cameraScreenWidth / modelScreenWidth;
                float yRatio = cameraScreenHeight / modelScreenHeight;
                // The smaller ratio belongs to the axis that will hit the target first. A 200 by
                // 100 model against 409.6 gives 2.048 and 4.096, so the size is divided by 2.048
                // and the width then fills the area. A zero extent gives an infinite ratio, so the
                // other axis decides.
                float min = Mathf.Min(xRatio, yRatio);
                // Only orthographicSize is changed, so this correction has an effect only on an
                // orthographic camera.
                camera.orthographicSize /= min;
            }
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Animatorのオブジェクトを回転
    /// </summary>
    /// <param name="studio"></param>
    /// <param name="angle"></param>
    private static void RotateAnimator(SpriteBakingStudio studio, float angle)
    {
        try
        {
            // Resetting first makes the result depend only on the angle passed in, so repeated
            // calls do not add up their rotations.
            studio.targetModel.transform.localRotation = Quaternion.identity;

            // Vector3.Angle is unsigned, between 0 and 180 degrees, so the sign has to be supplied
            // separately on the next lines.
            float modelAngle = Vector3.Angle(studio.targetModel.RealForward, studio.targetModel.OriForward);
            if (studio.targetModel.forward == StudioModel.Forward.PositiveX)
            {
                // For a model whose forward is PositiveX, the offset is negated so the correction
                // turns the other way.
                modelAngle *= -1;
            }

            // Rotating about world up through RealCenter moves the transform's position as well as
            // its rotation whenever the pivot is not its origin. With an offset of 0 and an angle
            // of 90, the model turns a quarter turn in place about its center.
            studio.targetModel.transform.RotateAround(studio.targetModel.RealCenter, Vector3.up, modelAngle + angle);
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// モデルの描画更新
    /// </summary>
    /// <param name="model"></param>
    /// <param name="updaters"></param>
    /// <param name="frame"></param>
    /// <param name="time"></param>
    public static void UpdateModel(StudioModel model, List<FrameUpdater> updaters, int frame, float time)
    {
        // Poses the model at the given clip time first, so anything the updaters or customizer
        // write to the same properties afterwards wins for this frame.
        model.targetAnimClip.SampleAnimation(model.gameObject, time);
        foreach (var updater in updaters)
        {
            // Null entries in the list are skipped, but a null list itself is not guarded.
            if (updater != null)
            {
                updater.UpdateFrame(frame, time);
            }
        }
        // The customizer runs after every updater, so it has the final say on the frame.
        if (model.customizer != null)
        {
            model.customizer.UpdateFrame(frame, time);
        }
    }

    /// <summary>
    /// 黒と白のテクスチャを使ってアルファの分かるテクスチャに生成
    /// </summary>
    /// <param name="texOnBlack"></param>
    /// <param name="texOnWhite"></param>
    /// <returns></returns>
    public static Texture2D ExtractTexture(Texture2D texOnBlack, Texture2D texOnWhite, int width, int height)
    {
        // The output has no mipmaps; both inputs must be readable and cover at least width by
        // height pixels.
        Texture2D outTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (int y = 0; y < outTex.height; y++)
        {
            for (int x = 0; x < outTex.width; x++)
            {
                Color onBlackColor = texOnBlack.GetPixel(x, y);
                Color onWhiteColor = texOnWhite.GetPixel(x, y);
                // Over black, a pixel renders as c·a, and over white as c·a + (1 − a), so the red
                // difference equals 1 − a. For example, black.r 0.3 and white.r 0.7 give alpha
                // 0.6. Only the red channel is used to measure alpha.
                float alpha = 1 - (onWhiteColor.r - onBlackColor.r);
                Color color = Color.clear;
                // Pixels with zero alpha are fully transparent and stay clear, which avoids
                // dividing by zero.
                if (alpha != 0)
                {
                    // Dividing by alpha removes the premultiplication by the black background, so
                    // 0.3 / 0.6 gives a true red of 0.5.
                    color = onBlackColor / alpha;
                }
                // Overwrites the alpha that the division above also scaled.
                color.a = alpha;
                outTex.SetPixel(x, y, color);
            }
        }
        return outTex;
    }

    /// <summary>
    /// x軸とy軸のトリム値を計算
    /// </summary>
    /// <param name="pivotX"></param>
    /// <param name="pivotY"></param>
    /// <param name="maxWidth"></param>
    /// <param name="maxHeight"></param>
    /// <param name="sttX"></param>
    /// <param name="endX"></param>
    /// <param name="sttY"></param>
    /// <param name="endY"></param>
    /// <param name="trimSttX"></param>
    /// <param name="trimEndX"></param>
    /// <param name="trimSttY"></param>
    /// <param name="trimEndY"></param>
    public static void CalcTrimXY(SpriteBakingStudio studio, int pivotX, int pivotY, int maxWidth, int maxHeight, int sttX, int endX, int sttY, int endY, ref int trimSttX, ref int trimEndX, ref int trimSttY, ref int trimEndY)
    {
        // When symmetricByPivot is on, the shorter side of the frame is widened so the pivot ends
        // up centered, then clamped to the texture.
        if (studio.symmetricByPivot)
        {
            // pivotが中央に来るように調整
            int distanceLeft, distanceRight;

            distanceLeft = pivotX - sttX;
            distanceRight = endX - pivotX;
            // With pivot 50, start 30 and end 90, the distances are 20 and 40, so the start moves
            // to 10. If clamping is needed, the result is no longer symmetric.
            if (distanceLeft > distanceRight)
            {
                endX = pivotX + distanceLeft;
                if (endX >= maxWidth)
                {
                    endX = maxWidth - 1;
                }
            }
            else if (distanceRight > distanceLeft)
            {
                sttX = pivotX - distanceRight;
                if (sttX < 0)
                {
                    sttX = 0;
                }
            }

            // Vertical centering applies only to the Top view; other views keep their own vertical
            // bounds.
            if (studio.viewType == SpriteBakingStudio.ViewType.Top)
            {
                int distanceUp, distanceDown;
                distanceUp = pivotY - sttY;
                distanceDown = endY - pivotY;
                if (distanceUp > distanceDown)
                {
                    endY = pivotY + distanceUp;
                    if (endY >= maxHeight)
                    {
                        endY = maxHeight - 1;
                    }
                }
                else if (distanceDown > distanceUp)
                {
                    sttY = pivotY - distanceDown;
                    if (sttY < 0)
                    {
                        sttY = 0;
                    }
                }
            }
        }

        // Merges this frame's bounds into the running trim rectangle, which keeps growing across
        // frames. Callers seed the start values high and the end values low, or with an earlier
        // result. The changes to sttX through endY above stay local, since those parameters are
        // passed by value.
        trimSttX = Mathf.Min(trimSttX, sttX);
        trimEndX = Mathf.Max(trimEndX, endX);
        trimSttY = Mathf.Min(trimSttY, sttY);
        trimEndY = Mathf.Max(trimEndY, endY);
    }

    /// <summary>
    /// テクスチャをトリムして返却
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="trimSttX"></param>
    /// <param name="trimEndX"></param>
    /// <param name="trimSttY"></param>
    /// <param name="trimEndY"></param>
    /// <returns></returns>
    public static Texture2D Trim(Texture2D tex, int trimSttX, int trimEndX, int trimSttY, int trimEndY)
    {
        try
        {
            // The end coordinates are inclusive, so a range from 10 to 89 gives 80 pixels.
            int width = trimEndX - trimSttX + 1;
            int height = trimEndY - trimSttY + 1;
            Texture2D outTex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            for (int y = 0; y < outTex.height; y++)
            {
                for (int x = 0; x < outTex.width; x++)
                {
                    // Copies pixels from the source starting at the trim origin, so the
                    // bottom-left of the trimmed area becomes (0, 0) in the output.
                    Color color = tex.GetPixel(trimSttX + x, trimSttY + y);
                    outTex.SetPixel(x, y, color);
                }
            }

            return outTex;
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnityException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// テクスチャのアルファ値が無いところを足切りする開始X、終了X、開始Y、終了Yを取得
    /// </summary>
    /// <param name="tex"></param>
    public static void CalcTextureBound(Texture2D tex, out int minX, out int maxX, out int minY, out int maxY)
    {
        try
        {
            // These sentinel values stay in place when the texture has no pixel with nonzero
            // alpha. Every later loop then starts out of range, so all four outputs come back as
            // sentinels and callers need to check for them.
            minX = int.MaxValue;
            maxX = int.MinValue;
            minY = int.MaxValue;
            maxY = int.MinValue;

            // 左から
            for (int x = 0; x < tex.width; x++)
            {
                // Scans column by column from the left; the first column containing any nonzero
                // alpha, however faint, becomes minX.
                for (int y = 0; y < tex.height; y++)
                {
                    float alpha = tex.GetPixel(x, y).a;
                    if (alpha != 0)
                    {
                        minX = x;
                        break;
                    }
                }
                if (minX != int.MaxValue)
                {
                    break;
                }
            }

            // 下から
            for (int y = 0; y < tex.height; y++)
            {
                // Starts at minX, because the columns to its left are already known to be empty.
                for (int x = minX; x < tex.width; x++)
                {
                    float alpha = tex.GetPixel(x, y).a;
                    if (alpha != 0)
                    {
                        minY = y;
                        break;
                    }
                }
                if (minY != int.MaxValue)
                {
                    break;
                }
            }

            // 右から
            for (int x = tex.width - 1; x >= minX; x--)
            {
                // Starts at minY, because the rows below it were found empty in the previous pass.
                for (int y = minY; y < tex.height; y++)
                {
                    float alpha = tex.GetPixel(x, y).a;
                    if (alpha != 0)
                    {
                        maxX = x;
                        break;
                    }
                }
                if (maxX != int.MinValue)
                {
                    break;
                }
            }

            // 上から
            for (int y = tex.height - 1; y >= minY; y--)
            {
                // Stays within minX and maxX, so the last pass checks only the columns already
                // found to hold content.
                for (int x = minX; x <= maxX; x++)
                {
                    float alpha = tex.GetPixel(x, y).a;
                    if (alpha != 0)
                    {
                        maxY = y;
                        break;
                    }
                }
                if (maxY != int.MinValue)
                {
                    break;
                }
            }
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// タイルをセット
    /// </summary>
    /// <param name="studio"></param>
    public static void SetTile(SpriteBakingStudio studio)
    {
        try
        {
            // Without a model or its skinned renderer, the tiles are left wherever they already
            // are.
            if (studio.targetModel == null || studio.targetModel.skinRndr == null)
            {
                return;
            }

            // GameObject.Find returns only active objects, so both tiles must be present and
            // active in the scene.
            var diaTile = GameObject.Find("DiaTile");
            var hexTile = GameObject.Find("HexTile");

            // If either tile is missing, neither tile is touched.
            if (diaTile == null || hexTile == null)
            {
                return;
            }

            if (studio.viewType == SpriteBakingStudio.ViewType.Quarter)
            {
                // In Quarter view, a grid type other than these three leaves both tiles unmoved.
                if (studio.gridType == SpriteBakingStudio.GridType.Diamond)
                {
                    SetTile(studio.targetModel, diaTile, studio.gridType);
                    // The unused tile is parked far away rather than deactivated, which keeps it
                    // active so the next Find still returns it.
                    hexTile.transform.position = new Vector3(10000, 10000, 10000);
                }
                else if (studio.gridType == SpriteBakingStudio.GridType.HorizontalHexagon || studio.gridType == SpriteBakingStudio.GridType.VerticalHexagon)
                {
                    SetTile(studio.targetModel, hexTile, studio.gridType);
                    diaTile.transform.position = new Vector3(10000, 10000, 10000);
                }
            }
            else
            {
                // Any view other than Quarter moves both tiles out of the way.
                diaTile.transform.position = new Vector3(10000, 10000, 10000);
                hexTile.transform.position = new Vector3(10000, 10000, 10000);
            }
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
        catch (System.DivideByZeroException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// タイルをセット
    /// </summary>
    /// <param name="model"></param>
    /// <param name="tile"></param>
    /// <param name="gridType"></param>
    private static void SetTile(StudioModel model, GameObject tile, SpriteBakingStudio.GridType gridType)
    {
        try
        {
            Renderer tileRndr = tile.GetComponent<Renderer>();
            if (tileRndr == null)
            {
                return;
            }

            // Resetting the scale first makes the measured renderer bounds reflect the unscaled
            // tile, so the scale computed below does not compound over repeated calls.
            tile.transform.localScale = new Vector3(1, 1, 1);
            // Puts the tile under the model's center, 0.01 below the bottom of its bounds, so it
            // sits just beneath the model's lowest point.
            tile.transform.position = new Vector3(model.RealCenter.x, model.RealCenter.y - (model.GetBounds().size.y / 2) - 0.01f, model.RealCenter.z);
            // The footprint is the larger of the local X and Z extents, so the tile covers the
            // model's widest horizontal side.
            float modelSize = Mathf.Max(model.GetLocalBounds().size.x, model.GetLocalBounds().size.z);

            float tileSize = 0;
            if (gridType == SpriteBakingStudio.GridType.Diamond)
            {
                // The expression reduces to width divided by the square root of 2, the side length
                // of a square whose corner-to-corner width is the measured width; a width of 2
                // gives 1.414.
                tileSize = tileRndr.bounds.size.x / 2 * (1 / Mathf.Sqrt(2)) * 2;
            }
            else if (gridType == SpriteBakingStudio.GridType.HorizontalHexagon || gridType == SpriteBakingStudio.GridType.VerticalHexagon)
            {
                // The expression reduces to width times the square root of 3 over 2, the
                // flat-to-flat span of a hexagon whose corner-to-corner width is the measured
                // width; a width of 2 gives 1.732.
                tileSize = tileRndr.bounds.size.x / 2 * (Mathf.Sqrt(3) / 2) * 2;
            }
            // Scaling by the footprint over the tile size makes one tile as wide as the model; for
            // example, a footprint of 1 and a tile size of 1.414 give 0.707.
            float scale = modelSize / tileSize;
            // Only X and Z are scaled, so the tile's thickness stays at 1.
            tile.transform.localScale = new Vector3(tile.transform.localScale.x * scale, 1, tile.transform.localScale.z * scale);

            tile.transform.rotation = Quaternion.identity;
            if (gridType == SpriteBakingStudio.GridType.VerticalHexagon)
            {
                // A vertical hexagon is the horizontal one turned 90 degrees about its own center.
                tile.transform.RotateAround(tile.transform.position, Vector3.up, 90);
            }
        }
        catch (System.NullReferenceException e)
        {
            throw e;
        }
        catch (UnityEngine.UnassignedReferenceException e)
        {
            throw e;
        }
        catch (System.DivideByZeroException e)
        {
            throw e;
        }
    }

    /// <summary>
    /// テクスチャをセーブ
    /// </summary>
    /// <param name="dirPath"></param>
    /// <param name="fileName"></param>
    /// <param name="tex"></param>
    public static void SaveTexture(string dirPath, string fileName, Texture2D tex)
    {
        try
        {
            // The .png extension is always appended, and WriteAllBytes replaces any existing file
            // at that path.
            var path = Path.Combine(dirPath, fileName + ".png");
            // EncodeToPNG reads the texture's CPU-side pixels, so the texture has to be readable,
            // which textures made with new Texture2D are.
            var bytes = tex.EncodeToPNG();
            File.WriteAllBytes(path, bytes);
        }
        catch (FileNotFoundException ex)
        {
            // Only FileNotFoundException is logged here; other IO errors, such as a missing
            // directory, reach the caller without a log entry.
            Debug.LogError(ex.Message);
            throw ex;
        }
        catch (System.NullReferenceException ex)
        {
            throw ex;
        }
        catch (UnityEngine.UnassignedReferenceException ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Writes the text to fileName.coord in dirPath, replacing any existing file, with the same
    /// logging and rethrow pattern as SaveTexture.
    /// </summary>
    public static void SaveCoordinate(string dirPath, string fileName, string text)
    {
        try
        {
            var path = Path.Combine(dirPath, fileName + ".coord");
            File.WriteAllText(path, text);
        }
        catch (FileNotFoundException ex)
        {
            Debug.LogError(ex.Message);
            throw ex;
        }
        catch (System.NullReferenceException ex)
        {
            throw ex;
        }
        catch (UnityEngine.UnassignedReferenceException ex)
        {
            throw ex;
        }
    }
}
