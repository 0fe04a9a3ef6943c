/*
 * Checks how the enterprise security settings gate the window: with security off, or with the
 * user's role not the administrator role, the window opens without a login, while a right login
 * with the permission enables the page and logs the user and company. A wrong password, a missing
 * permission or Cancel leaves the window hidden. Secure seeds a fresh server with one employee,
 * user, role link and permission row, and LogIn builds the dialog answer that types the
 * credentials and accepts.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using dotTime.Security;
using TimeSummit.Utilities;
using Xunit;

namespace Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Text of the refusal dialog, expected after a wrong password or a role without the
        /// permission.
        /// </summary>
        private const string NoAccess = "Security: This account does not have access to TimeSummit Utilities.";

        /// <summary>
        /// Enterprise security as asked; the employee Ann Admin of Acme logs in as "ann" with "pw"
        /// in a role (the administrator's unless told otherwise) that holds TSUtilities when asked.
        /// </summary>
        private static void Secure(int enabled = 1, bool administrator = true, bool permission = true)
        {
            Harness.NewServer();
            // The same employee GUID links the employee, security user and user-role rows; its
            // trailing comma and space let it open each VALUES list.
            var employee = "'0c8e7a52-3f41-4b9d-a6e2-5d7f1b9c3e84', ";
            // A fresh random GUID gives a role other than the administrator one, and the
            // permission row below then belongs to that role.
            var roleOfApplication = "'" + SecurityGUIDs.TimeSummit_AppSecID + "', '" + (administrator ? SecurityRole.TimeSummit_AdministratorRoleGuid : Guid.NewGuid()) + "'";
            // The statements run in this order on the new server; with permission false a
            // different permission name is inserted, so the role lacks TSUtilities.
            foreach (var sql in new[] { "UPDATE tb_Settings SET EnterpriseSecurity = " + enabled, "INSERT INTO tb_Company (Name) VALUES ('Acme')",
                "INSERT INTO tb_Employee VALUES (" + employee + "'Ann', 'Admin')", "INSERT INTO tb_SecurityUser VALUES (" + employee + "'ann', 'pw')",
                "INSERT INTO tb_SecurityUserRole VALUES (" + employee + roleOfApplication + ")",
                "INSERT INTO tb_SecurityRolePermission VALUES (" + roleOfApplication + ", '" + (permission ? "TSUtilities" : "Reports") + "')" })
                Harness.Value(sql);
        }

        /// <summary>
        /// Returns a dialog answer that fills the login form with the fixed name and the given
        /// password before accepting it, so it can be listed among other Dialogs answers.
        /// </summary>
        private static Action<Form> LogIn(string password) => form =>
        {
            form.Field<TextBox>("txtLoginName").Text = "ann";
            form.Field<TextBox>("txtPassword").Text = password;
            Harness.Accept(form);
        };

        [Fact]
        public void WithSecurityOffOrNoAdministratorTheWindowOpensWithoutLogin()
        {
            foreach (var administrator in new[] { true, false })
            {
                // The first pass turns security off with the administrator role; the second turns
                // it on with another role; neither may raise a dialog.
                Secure(administrator ? 0 : 1, administrator);
                using (var dialogs = new Dialogs())
                using (var form = Harness.Start())
                {
                    Assert.Empty(dialogs.Seen);
                    Assert.True(form.Visible && form.Page().Enabled);
                }
            }
        }

        [Fact]
        public void TheLoginComesBeforeThePageAndARightOneWithThePermissionLogsTheUserAndCompany()
        {
            Secure();
            bool? enabledAtLogin = null;
            var log = Harness.NewLogLines(() =>
            {
                Action<Form> logIn = form =>
                {
                    // Captured while the login dialog is open, so the later assertion can show the
                    // page was still disabled before the login.
                    enabledAtLogin = Application.OpenForms.OfType<MainForm>().Single().Page().Enabled;
                    LogIn("pw")(form);
                };
                using (var dialogs = new Dialogs(logIn))
                using (var form = Harness.Start())
                {
                    Assert.Equal(new[] { "Login: Login" }, dialogs.Seen);
                    Assert.True(form.Visible && form.Page().Enabled);
                }
            });
            Assert.False(enabledAtLogin);
            Assert.Contains("User: Ann Admin, Company: Acme", log);
        }

        [Fact]
        public void AWrongLoginOrOneWithoutThePermissionIsRefusedAndCancelClosesSilently()
        {
            // Each case gives the permission flag, the login answer and the expected dialogs: the
            // right password without permission and a wrong password both end in the refusal,
            // which the trailing OK answers, while Cancel shows only the login. The object cast
            // lets delegate and DialogResult answers share one tuple type.
            foreach (var (permission, answer, seen) in new[] { (false, (object)LogIn("pw"), new[] { "Login: Login", NoAccess }),
                (true, LogIn("wrong"), new[] { "Login: Login", NoAccess }), (true, DialogResult.Cancel, new[] { "Login: Login" }) })
            {
                Secure(1, true, permission);
                using (var dialogs = new Dialogs(answer, DialogResult.OK))
                using (var form = Harness.Start())
                {
                    Assert.Equal(seen, dialogs.Seen);
                    // In every case the window must stay hidden.
                    Assert.False(form.Visible);
                }
            }
        }
    }
}
