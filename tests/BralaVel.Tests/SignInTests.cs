/*
 * Types credentials into the device's sign-in screen, with or without a server, and checks the
 * screen reached and the alerts, snackbars and permission questions shown. It also checks which
 * keys land in the shared-property table. One test builds a stored email by signing in, then
 * deletes the key row straight from the database before running the device again.
 */
using Xunit;

namespace BralaVel.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Typed stops right after the password field command, so each test appends its own
        /// password.
        /// </summary>
        const string Typed = "type username warden@example.com;type password ";

        [Fact]
        public void SigningInStoresTheKeyAndEmailAndOpensTheLoadScreen()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The six-second wait lets the sign-in round trip finish before the final screen
                // is captured.
                var screen = Phone.Last(phone.Run(Typed + "drill-2026;tap ButtonLogin;wait 6"));
                Assert.Contains("[InitLoadScreen]", screen);
                Assert.Contains("permission question: allow android.permission.CAMERA?", screen);
                Assert.NotNull(phone.Property("ApplicationPreferences.AuthenticationKey"));
                Assert.NotNull(phone.Property("AccountEmail"));
                Assert.DoesNotContain("warden@example.com", phone.Property("AccountEmail")); // stored encrypted
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheAlertAndStoresNothing()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                var screen = Phone.Last(phone.Run(Typed + "guess;tap ButtonLogin;wait 6"));
                Assert.Contains("[GetStartedLogin]", screen);
                Assert.Contains("Error validating credentials", screen);
                // No progress indicator may remain on the final screen after the failed attempt.
                Assert.DoesNotContain("login_progress", screen);
                // Property gives null when no row exists, so these two lines confirm that nothing
                // was written.
                Assert.Null(phone.Property("ApplicationPreferences.AuthenticationKey"));
                Assert.Null(phone.Property("AccountEmail"));
            }
        }

        [Fact]
        public void AnUnreachableServerShowsTheSameAlert()
        {
            // A phone built without a server points at the fixed loopback address, and the test
            // expects the same alert as for a wrong password.
            using (var phone = new Phone())
                Assert.Contains("Error validating credentials", Phone.Last(phone.Run(Typed + "drill-2026;tap ButtonLogin;wait 6")));
        }

        [Fact]
        public void TheTrialButtonOpensTheSignUpLinkAndIsHiddenWithoutABrowser()
        {
            using (var phone = new Phone())
            {
                // The first run taps the trial button and checks the link it opens. The second run
                // starts with "--no-browser" and expects the button to be gone.
                Assert.Contains("browser opened: https://secure.example/signup/trial.mobile", phone.Run("tap ButtonNewAccount"));
                Assert.DoesNotContain("ButtonNewAccount", phone.Run("screen", "--no-browser"));
            }
        }

        [Fact]
        public void WithOnlyAnEmailStoredTheQrLoginButtonOpensTheScanner()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                phone.Run(Typed + "drill-2026;tap ButtonLogin;wait 6");
                // Scalar is used here only to run the DELETE. Keeping the email while removing the
                // key is what brings up the QR login button with the username filled in and
                // disabled.
                phone.Scalar<int>("DELETE FROM SharedProperty WHERE _Key = 'ApplicationPreferences.AuthenticationKey'");
                var screen = phone.Run("screen");
                Assert.Contains("Button ButtonQRLogin", screen);
                Assert.Contains("EditText username \"warden@example.com\" (disabled)", screen);
                Assert.Contains("[QrScannerActivity]", Phone.Last(phone.Run("tap ButtonQRLogin;wait 1")));
            }
        }

        [Fact]
        public void ACameraRefusedOnceShowsTheRationaleThenAsksAgain()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // The camera request is denied once, and the snackbar command then prints the
                // rationale. The final screen shows the camera permission being asked again.
                var output = phone.Run(Typed + "drill-2026;tap ButtonLogin;wait 6;permission deny;snackbar");
                Assert.Contains("snackbar: The camera is needed to scan badges. [OK]", output);
                Assert.Contains("permission question: allow android.permission.CAMERA?", Phone.Last(output));
            }
        }

        [Fact]
        public void TheLoadScreenDownloadsAndStoresTheRollCount()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                // SignIn grants the permission and waits, so the load screen can finish and move
                // on to the department list.
                var screen = Phone.Last(phone.Run(Phone.SignIn));
                Assert.Contains("[ListDepartmentsToFilterBy]", screen);
                // the sample data leaves Aroha, Ben, Dylan, Finn and Grace clocked in
                Assert.Equal("5", phone.Property("RollCount"));
                // Every employee the server holds is expected in the local Employee table.
                Assert.Equal(server.Employees, phone.Scalar<int>("SELECT COUNT(*) FROM Employee"));
                // A start time must be stored once the download is done.
                Assert.NotNull(phone.Property("UtcStartTimeInTicks"));
            }
        }
    }
}
