/*
 * A dialog that checks a typed password for one role. Enter presses OK and Escape closes with
 * Cancel. A wrong password shows a message and keeps the dialog open, with the typed text selected
 * for retyping.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SysaLix.Authority.Forms
{
    /// <summary>
    /// Asks for the password of a role: OK closes the dialog with DialogResult.OK only when the MD5
    /// of the typed text, as 32 hex digits, equals the role's EncryptedPassword4Switch in any
    /// letter case.
    /// </summary>
    public class FrmVerifyPassword : Form
    {
        private readonly SimpleRole _role;
        private readonly TextBox _txtPassword = new TextBox { PasswordChar = '*', Location = new Point(20, 45), Width = 240 };

        public FrmVerifyPassword(SimpleRole role)
        {
            _role = role;
            Text = "验证密码";
            ClientSize = new Size(280, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            var btnOk = new Button { Text = "确定", Location = new Point(100, 80) };
            // Only Cancel has a fixed DialogResult. OK sets one in code, so a wrong password does
            // not close the dialog.
            var btnCancel = new Button { Text = "取消", Location = new Point(185, 80), DialogResult = DialogResult.Cancel };
            btnOk.Click += BtnOk_Click;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.Add(new Label { Text = "角色: " + role?.Name, Location = new Point(20, 15), AutoSize = true });
            Controls.Add(_txtPassword);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            using var md5 = MD5.Create();
            // BitConverter writes the bytes as dash-separated uppercase hex pairs, for example
            // "E1-0A". Dropping the dashes leaves 32 hex digits, which is why the comparison below
            // ignores case.
            var hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(_txtPassword.Text))).Replace("-", "");
            // A null role, or a role with no stored digest, never matches, because no computed
            // hash equals null.
            if (string.Equals(hash, _role?.EncryptedPassword4Switch, StringComparison.OrdinalIgnoreCase))
            {
                // Setting DialogResult on a form shown with ShowDialog closes it.
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show("密码错误!");
            _txtPassword.SelectAll();
        }
    }
}
