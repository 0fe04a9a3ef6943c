using System;
using System.Windows.Forms;
using dotTime.UI.Utilities;

namespace dotTime.UI.Enterprise
{
    /// <summary>
    /// Logs a user with a role in the application in: OK sets the logged-in user; a wrong login
    /// closes with Abort.
    /// </summary>
    public class Login : Form
    {
        private readonly Guid _application;
        private readonly TextBox txtLoginName;
        private readonly TextBox txtPassword;

        /// <param name="application">The application the user logs in to.</param>
        /// <param name="option">Passed false by the program; nothing here depends on it.</param>
        public Login(Guid application, bool option)
        {
            _application = application;
            this.AddLabel("Enterprise security is on: log in to use this program.", 12, 12, 430, 20);
            txtLoginName = this.AddField("Login name:", 45, 12);
            txtPassword = this.AddField("Password:", 75, 12);
            txtPassword.UseSystemPasswordChar = true;
            this.MakeDialog("Login", 150, btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            var users = Enterprise.Query("SELECT u.EmployeeID FROM tb_SecurityUser u WHERE u.LoginName = @p0 AND u.Password = @p1"
                + " AND EXISTS (SELECT * FROM tb_SecurityUserRole r WHERE r.EmployeeID = u.EmployeeID AND r.ApplicationID = @p2)", txtLoginName.Text, txtPassword.Text, _application.ToString());
            if (users.Rows.Count > 0)
            {
                UserContext.LoggedInUser = new Guid((string)users.Rows[0][0]);
                DialogResult = DialogResult.OK;
            }
            else
                DialogResult = DialogResult.Abort;
        }
    }
}
