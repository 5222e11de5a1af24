/*
 * Lets a long task report its range, text and steps, and poll for cancelling.
 */
namespace meltaVia
{
    public interface IProgressCallback
    {
        void Begin(int minimum, int maximum);
        void SetText(string text);
        void StepTo(int val);
        void End();
        bool IsAborting { get; }
    }
}
