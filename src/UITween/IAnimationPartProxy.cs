namespace UITween
{
    public interface IAnimationPartProxy
    {
        bool IsObjectOpened();
        void ChangeStatus();
        void SetAnimationDuration(float duration);
        float GetAnimationDuration();
    }
}
