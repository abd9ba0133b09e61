/*
 * Contract for a badge-reading screen: callers show or clear detection-area text and refresh
 * in/out, time, sync and counter displays.
 */
namespace com.bralavel.mobile.shared.Screens
{
    public interface IBadgeReaderScreen
    {
        void ShowTextInsideDetectionArea(string title, string text);
        void ClearTextInsideDetectionArea();

        void RedrawInOutUI();

        void SetTimeUI(string text);

        void UpdateSyncMessageUI(string text);

        void UpdateEmployeeCounterUI();
        void UpdateJobCounterUI();
    }
}
