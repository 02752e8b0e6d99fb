/*
 * Checks codes against the signed-in user through SessionManager and uses SessionManager's idle
 * timeout for login expiry. Each successful call refreshes the last-action time.
 */
using Castle.DynamicProxy;
using SysaLix.Common;
using System;
using System.Linq;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public class PermissionInterceptor : BasePermissionInterceptor
    {
        protected override ActionResult VerifyPermission(string[] permissionCodes, bool matchAll)
        {
            var result = false;
            var resultAll = true;
            // The loop stops at the first failing code in match-all mode, reporting that code, or
            // at the first passing code in match-any mode.
            foreach (var item in permissionCodes)
            {
                var check = SessionManager.CheckPermission(item);
                result |= check.Success;
                resultAll &= check.Success;
                if (!check.Success & matchAll)
                {
                    return new ActionResult { Code = -1, Message = item };
                }
                else if (check.Success && !matchAll)
                {
                    return new ActionResult { Code = 0 };
                }
            }
            // Reached when no early return happened. With no codes at all, match-all yields 0
            // because resultAll starts true, while match-any yields -1 because result starts
            // false.
            return new ActionResult { Code = matchAll ? (resultAll ? 0 : -1) : (result ? 0 : -1), Message = string.Join(", ", permissionCodes) };
        }

        protected override bool LoginExpired()
        {
            return SessionManager.LoginExpired();
        }

        protected override void AfterProceed(IInvocation invocation)
        {
            // Runs only after the target returned, so a denied or throwing call does not reset the
            // idle timer.
            SessionManager.UpdateLastActionTime();
            base.AfterProceed(invocation);
        }
    }
}
