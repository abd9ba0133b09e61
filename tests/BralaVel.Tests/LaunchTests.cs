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
    }
}
