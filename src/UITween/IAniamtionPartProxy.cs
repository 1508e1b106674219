/*
 * Contract for toggling an animated part and getting or setting its duration.
 */
namespace UITween
{
    public interface IAniamtionPartProxy
    {
        bool IsObjectOpened();
        void ChangeStatus();
        void SetAniamtioDuration(float duration);
        float GetAnimationDuration();
    }
}
