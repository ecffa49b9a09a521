/*
 * Smoke tests: a fresh phone opens on the login page with both entries, and the default SignIn
 * reaches the welcome menu.
 */
using Xunit;

namespace SelteDex.Tests
{
    public class StartTests : JobTest
    {
        [Fact]
        public void TheAppStartsOnTheLoginPage()
        {
            string screen = Do("show");
            Assert.StartsWith("# Sonic Mobile Login", screen);
            Assert.Contains("usernameEntry RadEntry", screen);
            Assert.Contains("passwordEntry RadEntry", screen);
        }

        [Fact]
        public void SignInReachesTheMenu()
        {
            Assert.StartsWith("# Welcome back John Smith", SignIn());
        }
    }
}
