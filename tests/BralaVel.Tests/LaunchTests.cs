/*
 * Starts the device program, either fresh or after a sign-in, and checks which screen it opens
 * first. It also drives the in-process application's activity callbacks directly to check how a
 * long pause resets the record of the previous and current screens.
 */
using System;
using Xunit;

namespace BralaVel.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void AFreshDeviceOpensTheSignInScreen()
        {
            using (var phone = new Phone())
            {
                var screen = phone.Run("screen");
                Assert.Contains("[GetStartedLogin]", screen);
                Assert.Contains("EditText username", screen);
                Assert.Contains("EditText password", screen);
                Assert.Contains("mtc.db: tables", screen);
            }
        }

        [Fact]
        public void ASignedInDeviceGoesStraightToTheScanner()
        {
            using (var server = new TestServer())
            using (var phone = new Phone(server))
            {
                phone.Run(Phone.SignIn);
                Assert.Contains("[QrScannerActivity]", phone.Run("screen"));
            }
        }

        [Fact]
        public void AResumeAfterAMinutesPauseStartsAFreshScreenHistory()
        {
            var app = InProcess.App;
            app.OnActivityResumed("First");
            app.OnActivityPaused("First");
            app.OnActivityResumed("Second");
            Assert.Equal("First", app.TypeOfPreviousActivity());

            app.OnActivityPaused("Second");
            // The private lifecycle timestamp is set two minutes back, so the next resume looks as
            // if it follows a pause of over a minute. After that resume, the previous-screen
            // record is expected to be empty and no longer "First".
            typeof(InterceptCustomLocalized.GlobalApplication).GetField("_ActivityLifecyleChangedUtc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(app, DateTime.UtcNow.AddMinutes(-2));
            app.OnActivityResumed("Third");
            Assert.Equal("", app.TypeOfPreviousActivity());
            Assert.Equal("Third", app.TypeOfCurrentActivity());
        }
    }
}
