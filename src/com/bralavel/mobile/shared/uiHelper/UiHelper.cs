/*
 * Compute vertical positions for the QR scanner screen from measured heights, in two variants.
 * QrScannerLayoutKeyValuesVector uses the full scope width, while QrScannerLayoutKeyValues scales
 * it by a constant. Both centre the scope vertically and derive notification, logo, job-instance
 * and activity positions and the activity bar height from it, truncating each result to int.
 */
namespace com.bralavel.mobile.shared.uiHelper
{
    public class QrScannerLayoutKeyValuesVector
    {
        public int logoY;
        public int notificationY;
        public int jobInstanceY;
        public int activityY;
        public int activityBarsHeight;

        public QrScannerLayoutKeyValuesVector(int screenHeight, int syncAreaHeight, int logoHeight, int scopeWidth, int notificationAreaHeight, int countAreaHeight)
        {
            double scaleFactor = 1;

            int scopeSize = (int)(scopeWidth * scaleFactor);
            // Integer division centres the scope. For example, screenHeight 1000 and scopeWidth
            // 600 give scopeSize 600, so scopeY is 200. With notificationAreaHeight 100,
            // notificationY is 50. A scope taller than the screen gives a negative scopeY.
            int scopeY = (screenHeight - scopeSize) / 2;
            int notificationY = (scopeY - notificationAreaHeight) / 2;

            int topAreaHeight = logoHeight + syncAreaHeight;
            int syncY = (scopeY - topAreaHeight) / 2;
            // Continuing the example with logo 80, sync 40 and count area 100: topAreaHeight is
            // 120 and syncY is 40, so logoY = 1000 - (120 + 40 + 15) = 825.
            int logoY = (int)(screenHeight - (topAreaHeight + syncY + (0.15 * countAreaHeight)));
            int activityBarsHeight = (int)(scopeSize * 0.152);

            this.logoY = logoY;
            this.notificationY = notificationY;
            // In the example, jobInstanceY = (int)(200 + 69.6) = 269 and activityY = (int)(200 +
            // 600 - 160.8) = 639. activityBarsHeight is (int)91.2 = 91.
            this.jobInstanceY = (int)(scopeY + (0.116 * scopeWidth));
            this.activityY = (int)(scopeY + scopeSize - (0.268 * scopeWidth));
            this.activityBarsHeight = activityBarsHeight;
        }
    }

    public class QrScannerLayoutKeyValues
    {
        public int logoY;
        public int notificationY;
        public int jobInstanceY;
        public int activityY;
        public int activityBarsHeight;

        public QrScannerLayoutKeyValues(int screenHeight, int syncAreaHeight, int logoHeight, int scopeWidth, int notificationAreaHeight, int countAreaHeight)
        {
            double scaleFactor = 0.72117647;
            // With scopeWidth 600 the scope becomes (int)432.7 = 432, and screenHeight 1000 then
            // gives scopeY = 284.
            int scopeSize = (int)(scopeWidth * scaleFactor);
            int scopeY = (screenHeight - scopeSize) / 2;
            int notificationY = (scopeY - notificationAreaHeight) / 2;

            int topAreaHeight = logoHeight + syncAreaHeight;
            int syncY = (scopeY - topAreaHeight) / 2;
            int logoY = (int)(screenHeight - (topAreaHeight + syncY + (0.15 * countAreaHeight)));
            int activityBarsHeight = (int)(scopeSize * 0.1712887);

            this.logoY = logoY;
            this.notificationY = notificationY;
            // Unlike the full-width variant, both positions scale with scopeSize rather than
            // scopeWidth, and the job-instance row sits a bar height higher.
            this.jobInstanceY = (int)(scopeY + (scopeSize - (0.71451876 * scopeSize)) - activityBarsHeight);
            this.activityY = (int)(scopeY + scopeSize - (0.28448124 * scopeSize));
            this.activityBarsHeight = activityBarsHeight;
        }
    }
}
