/*
 * Checks permissions before any method marked with PermissionAttribute is allowed to run. A denied
 * call shows a message and the target never runs. An allowed call is then checked for an expired
 * login, which either a pluggable handler or a password dialog for the current role can approve.
 * Subclasses supply the actual checks. The base versions return Code -1 and "not expired".
 */
using Castle.DynamicProxy;
using SysaLix.Authority.Forms;
using SysaLix.Common;
using System;
using System.Windows.Forms;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public class BasePermissionInterceptor : BaseProxyInterceptor
    {
        public static Func<bool> LoginExpiredAction { get; set; }

        protected override bool BeforeProceed(IInvocation invocation)
        {
            // The selector attaches this interceptor only to methods carrying PermissionAttribute,
            // so auth is used without a null check.
            var auth = GetMethodAttribute<PermissionAttribute>(invocation);
            var result = VerifyPermission(auth.PermissionCodes, auth.MatchAll);
            if (!result.Success)
            {
                UnauthorizedPermission(result.Message);
                // Returning false makes Intercept stop before Proceed, so the target method is not
                // executed.
                return false;
            }

            if (LoginExpired())
            {
                if (LoginExpiredAction != null)
                {
                    // When a handler is set, its result alone decides whether the call proceeds,
                    // and no dialog is shown.
                    return LoginExpiredAction();
                }
                using FrmVerifyPassword frmVerifyPassword = new(RoleManager.Instance.CurrentRole as SimpleRole);
                frmVerifyPassword.StartPosition = FormStartPosition.CenterScreen;
                // Only DialogResult.OK lets the call through. The cast above yields null when
                // CurrentRole is not a SimpleRole.
                return frmVerifyPassword.ShowDialog() == DialogResult.OK;
            }
            return true;
        }

        protected virtual ActionResult VerifyPermission(string[] permissionCodes, bool matchAll)
        {
            return new ActionResult { Code = -1 };
        }

        protected virtual bool LoginExpired()
        {
            return false;
        }

        protected virtual void UnauthorizedPermission(string permissionCode)
        {
            MessageBox.Show("未授权的功能: " + permissionCode);
        }
    }
}
