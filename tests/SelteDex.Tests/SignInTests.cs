/*
 * Tests sign-in, logout, forgot-password, both menu modes, the theme switch and change-password on
 * a phone started from the base's Data. Each test drives the UI with Do commands, reads the
 * returned screen text and LastAlert, and checks Store for effects on the server side: sessions,
 * password resets, layouts and user passwords. Restart starts a new phone on the same Data, so
 * tests can check what outlasts a restart. The two menu tests share the Pages table through
 * EachEntryOpensItsPage.
 */
using Microsoft.Maui.ApplicationModel;
using Xunit;

namespace SelteDex.Tests
{
    public class SignInTests : JobTest
    {
        /// <summary>
        /// The running phone is stopped before a new one starts on the same Data, so later
        /// assertions see a fresh start and not live page state.
        /// </summary>
        void Restart()
        {
            Phone.Stop();
            Phone = SelteDex.Device.Phone.Start(Data);
        }

        /// <summary>
        /// Returns the login screen that follows logout, which callers search for the Forgot
        /// Password button.
        /// </summary>
        string Logout() => Do("tap Logout");

        [Fact]
        public void SettingsKeepsTheAddressAfterARestart()
        {
            SetAddress(Url);
            Assert.Equal("Settings: Settings saved.", LastAlert);
            Restart();
            // The Settings entry must show the same Url after Restart, so the saved address
            // outlived the stop.
            Assert.Contains($"webServiceEndPoint RadEntry: \"{Url}\"", Do("tap Settings"));
        }

        [Fact]
        public void SignInIsRefusedWithoutAnAddressOrWithAWrongPassword()
        {
            // No address has been set in this test, so this first Login fails on the missing
            // address.
            Do("type usernameEntry jsmith", "type passwordEntry pass1", "tap Login");
            Assert.Equal("Logon Error: WebService Address is Not Configured.", LastAlert);
            // A wrong password stays on the login page, and the empty Store.Sessions shows that a
            // refused sign-in opens no session.
            string screen = SignIn("jsmith", "wrong");
            Assert.StartsWith("Logon Error: ", LastAlert);
            Assert.EndsWith("Invalid UserID and/or Password", LastAlert);
            Assert.Contains("# Sonic Mobile Login", screen);
            Assert.Contains("btnLogin RadButton: [Login]", screen);
            Assert.Empty(Store.Sessions);
        }

        [Fact]
        public void SignInKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            SetAddress(Url);
            AssertNoFreeze("type usernameEntry jsmith", "type passwordEntry pass1", "tap Login");
            Assert.StartsWith("Logon Error: ", LastAlert);
        }

        [Fact]
        public void ForgotPasswordKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            SignIn();
            Logout();
            Do("type usernameEntry jsmith");
            // Store.PasswordResets must stay empty, so the slow path records no reset.
            AssertNoFreeze("tap \"Forgot Password?\"");
            Assert.StartsWith("Forgot Password Error: Error retrieving response from server.", LastAlert);
            Assert.Empty(Store.PasswordResets);
        }

        [Fact]
        public void ForgotPasswordShowsOnlyWhileTheLayoutTurnsItOn()
        {
            // A fresh start shows no Forgot Password button. It shows after a sign-in and logout,
            // and the passwordReset layout value False hides it at the next logout.
            Assert.DoesNotContain("Forgot Password?", Do("show"));
            SignIn();
            Assert.Contains("[Forgot Password?]", Logout());
            Store.SetLayoutValue("SonicWebMobile", "passwordReset", "False");
            SignIn();
            Assert.DoesNotContain("Forgot Password?", Logout());
        }

        [Fact]
        public void ForgotPasswordSendsTheResetForAKnownUserAndNeedsAUserid()
        {
            SignIn();
            Logout();
            // With no userid typed the tap is refused. With jsmith typed, exactly one reset is
            // recorded for jsmith.
            Do("tap \"Forgot Password?\"");
            Assert.Equal("Forgot Password Error: Please enter your Userid first.", LastAlert);
            Do("type usernameEntry jsmith", "tap \"Forgot Password?\"");
            Assert.Contains("Please check your e-mail for a new message with the subject line Sonic App Password Reset.", LastAlert);
            Assert.Equal(new[] { "jsmith" }, Store.PasswordResets);
        }

        // Each page a menu entry opens, by the entry's text (a TileMenu/PopoutMenu entry and the page's title).
        static readonly (string Entry, string Title)[] Pages =
        {
            ("Clock", "# Clock"), ("Time Entry", "# Time Entry"), ("Project Time", "# Project Time"),
            ("Timesheet", "# Timesheet"), ("Requests", "# Requests"),
        };

        /// <summary>
        /// For each Pages entry, the tap must land on a page whose title is followed by the back
        /// link, and back must return to a screen starting with menu.
        /// </summary>
        void EachEntryOpensItsPage(string menu)
        {
            foreach (var (entry, title) in Pages)
            {
                Assert.StartsWith(title + "  [< back]", Do($"tap \"{entry}\""));
                Assert.StartsWith(menu, Do("back"));
            }
        }

        [Fact]
        public void TileMenuShowsTheVisibleTilesEachOpensItsPageAndLogoutEndsTheSession()
        {
            // Schedule's tile is hidden before sign-in and Pages leaves Schedule out, so the walk
            // still passes without it.
            Store.Layouts.Single(l => l.control == "Schedule").visible = false;
            string screen = SignIn();
            Assert.StartsWith("# Welcome back John Smith\ntabs: *Sonic Tiles* | Profile", screen);
            Assert.Contains("[Clock]", screen);
            Assert.DoesNotContain("[Schedule]", screen);
            EachEntryOpensItsPage("# Welcome back John Smith");
            Assert.StartsWith("# Sonic Mobile Login", Logout());
            // Single requires exactly one session from the one sign-in, and Open false shows
            // logout closed it.
            Assert.False(Store.Sessions.Single().Open);
        }

        [Fact]
        public void PopoutMenuShowsTheVisibleItemsEachOpensItsPageAndLogoutEndsTheSession()
        {
            SignIn();
            // The menu switch only takes effect after logout, so the test logs out, hides
            // Schedule, and signs in again before checking the popout menu.
            Do("tab Profile", "toggle switchTileMenu off");
            Assert.Equal("Menu Mode: Please logout to switch the menu mode.", LastAlert);
            Do("tab \"Sonic Tiles\"", "tap Logout");
            Store.Layouts.Single(l => l.control == "Schedule").visible = false;
            string screen = SignIn();
            Assert.StartsWith("# Welcome back John Smith", screen);
            // The popout lists Profile and Logout first, then the visible pages in this order,
            // with Schedule gone.
            Assert.Contains("navigationView RadNavigationView: [Profile] [Logout] [Clock] [Time Entry] [Project Time] [Timesheet] [Requests]\n", screen);
            EachEntryOpensItsPage("# Welcome back John Smith");
            Assert.StartsWith("# My Profile  [< back]", Do("tap Profile"));
            Do("back");
            Assert.StartsWith("# Sonic Mobile Login", Logout());
            // This test signs in twice, so every stored session must be closed, not just one.
            Assert.All(Store.Sessions, s => Assert.False(s.Open));
        }

        [Fact]
        public void TheLayoutsDefaultPageOpensAtOnceInEitherMenu()
        {
            // With DefaultPage's heading set to Schedule, sign-in opens Schedule directly. Back
            // reaches the tile menu, and after the menu switch the same holds for the popout,
            // recognised by [Profile] [Logout].
            Store.Layouts.Single(l => l.control == "DefaultPage").heading = "Schedule";
            Assert.StartsWith("# Schedule  [< back]", SignIn());
            Assert.StartsWith("# Welcome back John Smith\ntabs: *Sonic Tiles*", Do("back"));
            Do("tab Profile", "toggle switchTileMenu off", "tab \"Sonic Tiles\"", "tap Logout");
            Assert.StartsWith("# Schedule  [< back]", SignIn());
            Assert.Contains("[Profile] [Logout]", Do("back"));
        }

        [Fact]
        public void DarkThemeIsStoredAndAppliesAtTheNextStart()
        {
            SignIn();
            Do("tab Profile", "toggle switchTheme on");
            Assert.Equal("Theme Mode: Please restart Sonic Mobile to switch the theme mode.", LastAlert);
            // The switch is stored, but UserAppTheme stays Light until Restart; after it, the
            // login page shows the dark icon and Profile shows the switch on.
            Assert.Equal(AppTheme.Light, Phone.Ui(() => Phone.App.UserAppTheme));
            Restart();
            Assert.Equal(AppTheme.Dark, Phone.Ui(() => Phone.App.UserAppTheme));
            Assert.Contains("Image: sonicmobile_icon_dark.png", Do("show"));
            SignIn();
            Assert.Contains("switchTheme Switch: on", Do("tab Profile"));
        }

        [Fact]
        public void ChangePasswordRefusesAMismatchOrAWrongCurrentOneAndTheNewOneSignsIn()
        {
            SignIn();
            // passwordEntry holds the current password. Here new1 against new2 fails the match
            // check first.
            Do("tab Profile", "type passwordEntry pass1", "type newpasswordEntry new1", "type confirmnewpasswordEntry new2", "tap \"Change Password\"");
            Assert.Equal("Change Password Error: New Password and Confirm New Password must match.", LastAlert);
            // With the confirmation fixed but a wrong current password, the current-password check
            // refuses, and the stored password stays pass1.
            Do("type passwordEntry nope", "type confirmnewpasswordEntry new1", "tap \"Change Password\"");
            Assert.Equal("Change Password Error: Current password is incorrect.", LastAlert);
            Assert.Equal("pass1", Store.Users[0].password);
            // The form now holds pass1, new1 and new1. Success clears the new-password entry.
            string screen = Do("type passwordEntry pass1", "tap \"Change Password\"");
            Assert.Equal("Change Password: Password Changed Successfully.", LastAlert);
            Assert.Contains("newpasswordEntry RadEntry: \"\"", screen);
            Do("tab \"Sonic Tiles\"", "tap Logout");
            // The old password is refused and only new1 signs in.
            SignIn("jsmith", "pass1");
            Assert.EndsWith("Invalid UserID and/or Password", LastAlert);
            Assert.StartsWith("# Welcome back John Smith", SignIn("jsmith", "new1"));
        }

        [Fact]
        public void ChangePasswordKeepsThePhoneAnsweringWhileTheServerIsSlow()
        {
            SignIn();
            Do("tab Profile", "type passwordEntry pass1", "type newpasswordEntry new1", "type confirmnewpasswordEntry new1");
            AssertNoFreeze("tap \"Change Password\"");
            Assert.StartsWith("Change Password Error: ", LastAlert);
            // A slow change must leave the stored password untouched.
            Assert.Equal("pass1", Store.Users[0].password);
        }
    }
}
