/**
 * A video player control as ShowPhotosView drives it (hardware: AVProMediaPlayerCtrl, software: IjkMediaPlayerCtrl).
 */
public interface IMediaPlayerCtrlBase
{
    void Init();
    void Load(string url);
    void Play();
    void Pause();
    void Stop();
    void UnLoad();
    bool IsPlaying();
    int GetSeekPosition();
    int GetDuration();
    float GetSeekBarValue();
    int GetCurrentSeekPercent();
    void SetSeekBarValue(float value);
}
