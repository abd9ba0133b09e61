/*
 * Drives the device to the scanner, then feeds it camera images and NFC tags. The tests check
 * beeps, the names and counts printed on screen, the stopwatch, the scan-mode icons, the detector
 * fallback and the start-again dialog. Beeps counts the printed scan_beep lines, so the tests
 * expect a beep from camera scans and none from tag scans. Local clock-entry counts read from the
 * device database confirm who was cleared.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace BralaVel.Tests
{
    public class ScannerTests
    {
        static int Beeps(string output) => Regex.Matches(output, "beep: scan_beep").Count;

        [Fact]
        public void ABadgeSeenByTheCameraClearsThatPerson()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The badge image is written into the phone's folder before the run, and the
                // camera command passes its path to the device. Clearing one of five people leaves
                // "4" on the count label.
                var output = phone.Run(Phone.ToScanner + ";hint finish;camera " + phone.Badge("EMP-1001"));
                Assert.Equal(1, Beeps(output));
                Assert.Contains("TextView textNotification1 \"Aroha Ngata\"", Phone.Last(output));
                Assert.Contains("TextView textScannerInOutLabel1 \"4\"", Phone.Last(output));
                Assert.Equal(0, phone.Scalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _EmployeeGUID = ?", server.Employee("Aroha").ToString()));
            }
        }

        [Fact]
        public void ATagClearsThatPersonWithoutABeepAndOtherTagsAreIgnored()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The first tag, typed text/plain, is expected to change nothing, so the count
                // stays at "5". After the 2.5-second wait, the same tag with no type clears the
                // person, still without a beep.
                var output = phone.Run(Phone.ToScanner + ";hint finish;nfc EMP-1002 text/plain;wait 2.5;nfc EMP-1002");
                Assert.Equal(0, Beeps(output));
                var plain = Phone.After(output, "nfc EMP-1002 text/plain");
                Assert.Contains("TextView textScannerInOutLabel1 \"5\"", plain);
                Assert.Contains("TextView textNotification1 \"Ben Carter\"", Phone.Last(output));
                Assert.Equal(0, phone.Scalar<int>("SELECT COUNT(*) FROM ClockEntry WHERE _EmployeeGUID = ?", server.Employee("Ben").ToString()));
            }
        }

        [Fact]
        public void TheSameBadgeWithinFifteenSecondsIsIgnoredAndAnUnknownOneChangesNothing()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                var aroha = phone.Badge("http://badges.example/EMP-1001");
                // The scans run in order: an unknown badge, a longer badge text ending in a known
                // id, no code, then the known badge again. Only one beep is expected, because the
                // unknown badge and the repeat within fifteen seconds should both be ignored.
                var output = phone.Run(Phone.ToScanner + ";hint finish;camera " + phone.Badge("EMP-9999") + ";camera " + aroha + ";camera none;camera " + aroha);
                Assert.Equal(1, Beeps(output));
                // The prefix match finds the first camera command, the unknown badge, and the
                // count there is still "5".
                var unknown = Phone.After(output, "camera");
                Assert.Contains("TextView textScannerInOutLabel1 \"5\"", unknown);
                Assert.Contains("TextView textScannerInOutLabel1 \"4\"", Phone.Last(output));
            }
        }

        [Fact]
        public void TheLastPersonFreezesTheStopwatch()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Five tags clear all five clocked-in people. The screen is printed after 2.5
                // seconds and printed again after another 1.5 seconds, giving two timer readings.
                var output = phone.Run(Phone.ToScanner + ";hint finish;nfc EMP-1001;nfc EMP-1002;nfc EMP-1004;nfc EMP-1006;nfc EMP-1007;wait 2.5;screen;wait 1.5");
                // Everything from the last screen command onwards holds both screen dumps.
                var done = output.Substring(output.LastIndexOf("> screen"));
                Assert.Contains("\"✓\"", done);
                Assert.Contains("image=scanner_background\n", done.Replace("\r", ""));
                var frozen = Regex.Matches(done, "textTimer1 \"(\\d\\d:\\d\\d)\"");
                // Two equal mm:ss readings taken 1.5 seconds apart mean the timer has stopped.
                Assert.Equal(frozen[0].Groups[1].Value, frozen[1].Groups[1].Value);
                Assert.NotNull(phone.Property("UtcFinishTimeInTicks"));
            }
        }

        [Fact]
        public void TheModeIconsSwitchToNfcOnlyAndBack()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // Tapping the QR icon switches to NFC only, and a tag still clears a person in
                // that mode. Tapping the other icon switches back to QR mode.
                var output = phone.Run(Phone.ToScanner + ";hint finish;tap iconContainerQr;wait 0.5;nfc EMP-1001;tap iconContainer1;wait 0.5");
                var nfcOnly = Phone.After(output, "tap iconContainerQr");
                Assert.Contains("labelDebugInfoNfc \"NFC Mode\"", nfcOnly);
                Assert.Contains("TextView textNotification1 \"Aroha Ngata\"", Phone.After(output, "nfc EMP-1001"));
                Assert.Contains("labelDebugInfo \"QR Code Mode\"", Phone.Last(output));
            }
        }

        [Fact]
        public void TheHintShowsOnceOnNfcDevicesOnly()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The hint shows at the end of the first run. After a second run cancels it, a
                // third run's screen no longer shows it, so the choice persists in the phone's
                // folder.
                Assert.Contains("hint: Switch Modes", Phone.Last(phone.Run(Phone.ToScanner)));
                phone.Run("hint cancel");
                Assert.DoesNotContain("hint:", phone.Run("screen"));
            }
            // A new server and phone start without any stored hint state. The device is launched
            // with "--no-nfc", and the hint must not appear at all.
            using (var server = new TestServer())
            using (var phone = new Phone(server))
                Assert.DoesNotContain("hint:", phone.Run(Phone.ToScanner, "--no-nfc"));
        }

        [Fact]
        public void ABrokenDetectorFallsBackToZXingAndScans()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The device is launched with its first detector broken. The 7.5-second wait lets
                // the announced two-second fallback happen before the badge is shown, and the
                // stored defaultBarcodeDetector setting is then expected to read "2".
                var output = phone.Run(Phone.ToScanner + ";hint finish;wait 7.5;camera " + phone.Badge("EMP-1001"), "--play-services broken");
                Assert.Contains("toast: Barcode detection failed. Trying alternative option in 2 seconds.", output);
                Assert.Equal("2", phone.Property("defaultBarcodeDetector"));
                Assert.Equal(1, Beeps(output));
            }
        }

        [Fact]
        public void StartAgainRefillsTheRollCallFromTheServer()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // One person is cleared, and then Start again is accepted. After three seconds the
                // roll call has been downloaded again and the department list is showing.
                var output = phone.Run(Phone.ToScanner + ";hint finish;nfc EMP-1001;tap textStartNew;dialog positive;wait 3");
                Assert.Contains("dialog: [Start again?]", output);
                Assert.Contains("[ListDepartmentsToFilterBy]", Phone.Last(output));
                // Counts the people with an entry of action 10 and none of action 20. The cleared
                // person is counted again, giving five.
                Assert.Equal(5, phone.Scalar<int>("SELECT COUNT(DISTINCT _EmployeeGUID) FROM ClockEntry WHERE _ClockAction = 10 AND _EmployeeGUID NOT IN (SELECT _EmployeeGUID FROM ClockEntry WHERE _ClockAction = 20)"));
                Assert.Equal("5", phone.Property("RollCount"));
            }
        }
    }
}
