using UnityEngine;

/// <summary>
/// フレームを更新します。
/// </summary>
public abstract class FrameUpdater : MonoBehaviour
{
    /// <summary>
    /// 指定したフレームを更新します。
    /// </summary>
    /// <param name="frame">更新したいフレーム</param>
    /// <param name="time">更新したい時間</param>
    public abstract void UpdateFrame(int frame, float time);
}
