/*
 * Starts the example app. Authority.Init and DbContext.Init run first. SessionManager then gets a
 * login hook, which looks the user up by exact username and password, and a logout hook, which
 * clears the session user. The default admin is signed in before any window opens, and a failed
 * login shows its message and ends Main. MainForm runs as a proxy built with the permission and
 * action-log interceptors, and logout runs only once Application.Run returns after the form
 * closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SysaLix.Authority.AppService;
using SysaLix.Authority.DBContext;
using SysaLix.Authority.DynamicProxy;
using SysaLix.Authority.Entity;
using SysaLix.Common;

namespace SysaLix.Authority.Example
{
    /// <summary>
    /// The host's part: roles and permissions, the database, a login hook, and a guarded form.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Authority.Init();
            DbContext.Init();
            SessionManager.LoginAction = (username, password) =>
            {
                var user = new UserRepository().GetList(x => x.Username == username && x.Password == password).FirstOrDefault();
                SessionManager.User = user;
                // If no row matches, user is null, which clears the session user and gives code -1
                // with the error text; a match gives code 0 and no message.
                return new ActionResult { Code = user == null ? -1 : 0, Message = user == null ? "用户名或密码错误" : null };
            };
            SessionManager.LogoutAction = () =>
            {
                SessionManager.User = null;
                return new ActionResult();
            };

            var login = SessionManager.LoginUser(User.DefaultAdminUsername, User.DefaultPassword);
            if (!login.Success)
            {
                MessageBox.Show(login.Message);
                return;
            }
            // The proxy must be run, not new MainForm(). Otherwise the button handlers would reach
            // the guarded methods with no permission check and no log entry.
            Application.Run(Authority.CreateProxyForm<MainForm>(new BaseProxyInterceptor[] { new PermissionInterceptor(), new ActionLogInterceptor() }));
            SessionManager.LogoutUser();
        }
    }

    public class MainForm : Form
    {
        private readonly Label _result = new Label { Location = new Point(20, 60), AutoSize = true };

        public MainForm()
        {
            Text = "SysaLix.Authority";
            ClientSize = new Size(360, 100);
            var btnEditRole = new Button { Text = "权限设置", Location = new Point(20, 20), Width = 150 };
            var btnForbidden = new Button { Text = "无权功能", Location = new Point(190, 20), Width = 150 };
            // The proxy overrides the guarded methods, so these calls pass its interceptors.
            btnEditRole.Click += (sender, e) => Show(EditRole());
            btnForbidden.Click += (sender, e) => Show(Forbidden());
            Controls.AddRange(new Control[] { btnEditRole, btnForbidden, _result });
        }

        [Permission("Authority.EditRole")]
        [ActionLog("权限设置")]
        public virtual ActionResult EditRole()
        {
            return new ActionResult { Message = "权限设置: " + SessionManager.User.Username };
        }

        [Permission("Example.Forbidden")]
        [ActionLog("无权功能")]
        public virtual ActionResult Forbidden()
        {
            return new ActionResult { Message = "无权功能已执行" };
        }

        private void Show(ActionResult result)
        {
            // The tests show that a denied guarded call returns null, so a refused button shows
            // the not-run text instead of a message.
            _result.Text = result == null ? "未执行" : result.Message;
        }
    }
}
