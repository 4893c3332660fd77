/*
 * Gates a playlist switch behind a login dialog. OK checks the typed name and password against the
 * User table of an XML dataset that is read afresh on each attempt. A match sets DialogResult.OK,
 * which closes the modal form; a mismatch shows an error, clears the password and keeps the form
 * open.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// Asks for a user name and password before a hotkey switches playlist. The users are those of
    /// the web console beside the player (DB\EmsPlayWeb.xml under the same root); OK closes the
    /// form with DialogResult.OK only for a user and password found there.
    /// </summary>
    public class PasswordForm : Form
    {
        public const string USERS_FILE = "DB\\EmsPlayWeb.xml";

        private Label lblUsername;
        private Label lblPassword;
        private Label lblError;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnOK;
        private Button btnCancel;

        public PasswordForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblUsername = new Label { Name = "lblUsername", Text = "User name", Location = new Point(12, 15), Size = new Size(80, 20) };
            txtUsername = new TextBox { Name = "txtUsername", Location = new Point(100, 12), Size = new Size(180, 20) };
            lblPassword = new Label { Name = "lblPassword", Text = "Password", Location = new Point(12, 45), Size = new Size(80, 20) };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(100, 42), Size = new Size(180, 20), UseSystemPasswordChar = true };
            lblError = new Label { Name = "lblError", Location = new Point(12, 72), Size = new Size(270, 20), ForeColor = Color.Red };
            btnOK = new Button { Name = "btnOK", Text = "OK", Location = new Point(124, 98), Size = new Size(75, 25) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(205, 98), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;

            ClientSize = new Size(294, 135);
            Controls.AddRange(new Control[] { lblUsername, txtUsername, lblPassword, txtPassword, lblError, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Name = "PasswordForm";
            Text = "Password";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (CheckUser(txtUsername.Text, txtPassword.Text))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            lblError.Text = "Wrong user name or password.";
            txtPassword.Text = "";
            txtPassword.Focus();
        }

        private static bool CheckUser(string username, string password)
        {
            // An empty name or password is refused without reading the file.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return false;
            // A file that cannot be read, or a missing User table or column, throws into the catch
            // below; the error is logged and the login is refused.
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(Path.Combine(EMSConsts.GetBasePath(), USERS_FILE), XmlReadMode.ReadSchema);
                foreach (DataRow row in ds.Tables["User"].Rows)
                {
                    // Both values are compared as exact, case-sensitive strings.
                    if (row["Username"].ToString() == username && row["Passwd"].ToString() == password)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("PASSWORD", ex);
            }
            return false;
        }
    }
}
