/*
 * Tests the main window's startup state and its two password dialogs, each test running inside
 * Gui.Run. EnterPassword and ChangePassword click a button on the main window and let Gui.Answer
 * fill in the dialog that opens. ChangePassword also dismisses the message box that reports the
 * outcome and returns what was shown. The last test changes the password and then uses the new one
 * to uncover the advanced functions in the same window.
 */
using System.Windows.Forms;
using Xunit;

namespace SelsaTiaGUI.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartsUnloadedWithStartDisabledAndAdvanceCovered()
        {
            Gui.Run(() =>
            {
                var main = Gui.Start();
                Assert.Equal("SelsaTia GUI", main.Text);
                Assert.Equal("Unload device !", Gui.Get<TextBox>(main, "textBox_Status").Text);
                // START stays disabled here because OPEN has not been clicked yet.
                Assert.False(Gui.Get<Button>(main, "button_Start").Enabled);
                // The advance button is visible while the advanced functions are covered. Hiding
                // it is how uncovering shows.
                Assert.True(Gui.Get<Button>(main, "button_Advance").Visible);
            });
        }

        static void EnterPassword(BriteFen.MainForm main, string password)
        {
            // Only one answer is queued, so the password dialog is the only dialog this expects to
            // appear.
            Gui.Answer(() => Gui.Click(main, "button_Advance"), f => { Gui.Type(f, "textBox_Password", password); Gui.Click(f, "button_OK"); });
        }

        [Fact]
        public void AdvanceFunctionUncoversOnlyOnTheRightPassword()
        {
            Gui.Run(() =>
            {
                var main = Gui.Start();
                EnterPassword(main, "wrongpsw");
                Assert.True(Gui.Get<Button>(main, "button_Advance").Visible);
                EnterPassword(main, "12345678");
                Assert.False(Gui.Get<Button>(main, "button_Advance").Visible);
            });
        }

        /// <summary>
        /// Answers two dialogs: the change dialog, then the message box with the outcome. The
        /// returned list holds both entries, and the second carries the outcome text.
        /// </summary>
        static System.Collections.Generic.List<string> ChangePassword(BriteFen.MainForm main, string old, string fresh, string confirm)
        {
            return Gui.Answer(() => Gui.Click(main, "button1"),
                f => { Gui.Type(f, "textBox_Old", old); Gui.Type(f, "textBox_New", fresh); Gui.Type(f, "textBox_Confirm", confirm); Gui.Click(f, "button_OK"); },
                f => Gui.Close(f, DialogResult.OK));
        }

        [Fact]
        public void ChangePasswordTakesEightCharactersAndRefusesShortOrMismatched()
        {
            Gui.Run(() =>
            {
                var main = Gui.Start();
                // Refused in turn are a three-character new password, a confirmation that differs
                // in its last character, and a wrong old password. Only the fourth call succeeds,
                // with the current password and two matching eight-character entries.
                Assert.Contains("Error Message: Warning: Fail change password !!", ChangePassword(main, "12345678", "abc", "abc"));
                Assert.Contains("Error Message: Warning: Fail change password !!", ChangePassword(main, "12345678", "abcdefgh", "abcdefgX"));
                Assert.Contains("Error Message: Warning: Fail change password !!", ChangePassword(main, "00000000", "abcdefgh", "abcdefgh"));
                Assert.Contains("PASS: Change Password Successfully !!", ChangePassword(main, "12345678", "abcdefgh", "abcdefgh"));
                // The new password now uncovers the advanced functions. The old one would not.
                EnterPassword(main, "abcdefgh");
                Assert.False(Gui.Get<Button>(main, "button_Advance").Visible);
            });
        }
    }
}
