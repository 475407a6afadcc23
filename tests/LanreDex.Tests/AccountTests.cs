using System.Threading.Tasks;
using Xunit;

namespace LanreDex.Tests
{
    // Sign in, sign up, guest and log out, tapped and typed on the phone as a user would.
    public class AccountTests
    {
        [Fact]
        public async Task SignInRefusesAWrongPasswordThenOpensTheMenuAndTheSessionSurvivesARestart()
        {
            // Each test starts its own backend and phone through AppSession. It drives the phone
            // with text commands: tap, type, pick, answer a dialog, wait, back. It then asserts on
            // the screen text that Do returns, which shows the page as "== PageName" and each
            // control as Type#Name "text". The 1.1 to 1.6 second waits keep taps apart, so the
            // app's lastClick check, which AppSession resets on restart, does not drop the next
            // tap as a double tap.
            await using var app = await AppSession.StartAsync();
            // Tapping ButtonLogin with both fields empty gives a prompt rather than a request.
            Assert.Contains("Enter login and password", app.Do("tap ButtonLogin"));
            app.Do("wait 1.6");
            // SignIn defaults to the seeded customer's login, so only the wrong password makes
            // this attempt fail.
            Assert.Contains("Invalid login or password", app.SignIn(password: "wrong"));
            app.Do("wait 1.6");
            // The same account signs in with a phone number in place of the email, with SignIn's
            // default password.
            var menu = app.SignIn(login: "0501234567");
            Assert.Contains("== MapPage", menu);
            Assert.Contains("\"500.00 UAH\"", menu);

            // Restart builds a new MainActivity over the same DataDir, so the sign-in stored on
            // the phone takes the app straight past the login page.
            app.Restart();
            Assert.Contains("== MainMenuView", app.Do("show"));
        }

        [Fact]
        public async Task SignUpLandsOnTheMenuAndTheNewAccountSignsInAgainAfterLogOut()
        {
            await using var app = await AppSession.StartAsync();
            app.Do("tap LabelCheckIn", "type EntryEmail ivan@example.com", "type EntryPassword pass1234", "type EntryPasswordRepeat pass1234",
                "type EntryFirstName Ivan", "type EntryLastName Koval", "pick PickerCountry Ukraine", "type EntryPhone 671112233", "pick checkLegal on",
                "tap ButtonContinue", "pick PickerSex Male", "pick EntryTown Kyiv", "tap ButtonReg");
            // Skip the optional step after registration, answer No to the dialog that follows,
            // then open the menu to see the new account's name.
            var menu = app.Do("tap ButtonSkip", "answer No", "tap MenuIcon_Clicked");
            Assert.Contains("\"Ivan Koval\"", menu);

            // Logging out needs a Yes to the confirmation, and it lands on the login page.
            var login = app.Do("wait 1.6", "tap GridExit", "answer Yes");
            Assert.Contains("== LoginPage", login);
            app.Do("wait 1.6");
            Assert.Contains("== MapPage", app.SignIn("ivan@example.com", "pass1234"));
        }

        [Fact]
        public async Task SignUpWaitsForAnEmptyFieldAndAResetPasswordSignsIn()
        {
            await using var app = await AppSession.StartAsync();
            var form = app.Do("tap LabelCheckIn", "type EntryEmail ivan@example.com", "type EntryPassword pass1234", "type EntryPasswordRepeat pass1234",
                "type EntryLastName Koval", "pick PickerCountry Ukraine", "type EntryPhone 671112233", "pick checkLegal on");
            // The trailing "\n" in the next assertion matches the button only when no "
            // (disabled)" suffix follows its text, so together these two lines show that typing
            // the last empty field enables it.
            Assert.Contains("Button#ButtonContinue \"SIGN UP\" (disabled)", form);
            Assert.Contains("Button#ButtonContinue \"SIGN UP\"\n", app.Do("type EntryFirstName Ivan"));
            // The password fields are needed too, also when they were never touched.
            var noPassword = app.Do("back", "wait 1.1", "tap LabelCheckIn", "type EntryEmail ivan@example.com", "type EntryFirstName Ivan",
                "type EntryLastName Koval", "pick PickerCountry Ukraine", "type EntryPhone 671112233", "pick checkLegal on");
            Assert.Contains("Button#ButtonContinue \"SIGN UP\" (disabled)", noPassword);

            // Back and a wait return to the login page, whose restore link opens the reset form
            // for the seeded customer's email.
            app.Do("back", "wait 1.1", "tap LabelRestorePass", "type EmailEntry olena@example.com");
            Assert.Contains("Email sent", app.Do("tap ButtonReset"));
            var mail = await new System.Net.Http.HttpClient().GetStringAsync(app.Backend.Url + "/test/mail");
            var password = System.Text.RegularExpressions.Regex.Match(mail, "\"Password\":\"([^\"]+)\"").Groups[1].Value;
            app.Do("back", "wait 1.1");
            // The reset password now signs in with SignIn's default login.
            Assert.Contains("== MapPage", app.SignIn(password: password));
        }

        [Fact]
        public async Task AGuestGetsTheGuestMenu()
        {
            await using var app = await AppSession.StartAsync();
            var menu = app.Do("tap ButtonGuest", "answer No", "tap MenuIcon_Clicked");
            Assert.Contains("Label#LabelNameGuest \"Guest\"", menu);
            // GridExit is the log-out entry, and it is absent for a guest.
            Assert.DoesNotContain("GridExit", menu);
        }
    }
}
