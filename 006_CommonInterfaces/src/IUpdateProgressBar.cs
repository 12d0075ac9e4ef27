/*
 * Lets work code drive a progress display without holding its window: start with a maximum, step
 * with optional text, relabel, change or read the maximum, then stop.
 */
namespace CommonInterfaces
{
    public interface IUpdateProgressBar
    {
        bool AsyncInstall { get; set; }
        bool AsyncUninstall { get; set; }
        bool AsyncSetup { get; set; }
        bool RestartProgress { get; set; }

        void StartProgressBar(int max);
        void UpdateProgressBar(string text = null);
        void StopProgressBar();
        void SetTextLabel(string text);
        void UpdateProgressMax(int max);
        int GetProgressMax(bool invoke = true);
    }
}
