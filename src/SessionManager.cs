/*
 * Static session state. It holds the signed-in User and lets the host plug in login and logout
 * through delegates, which default to Code -1. It checks permission codes against the role whose
 * Id matches the user's RoleId. It also tracks an idle timeout that PermissionInterceptor reads
 * and refreshes.
 */
using SysaLix.Authority.Entity;
using SysaLix.Common;
using System;
using System.Linq;

namespace SysaLix.Authority
{
    public static class SessionManager
    {
        public static User User { get; set; }

        public static Func<string, string, ActionResult> LoginAction { get; set; }

        public static Func<ActionResult> LogoutAction { get; set; }

        public static ActionResult LoginUser(string username, string password)
        {
            if (LoginAction != null)
            {
                return LoginAction(username, password);
            }
            return new ActionResult { Code = -1 };
        }

        public static ActionResult LogoutUser()
        {
            if (LogoutAction != null)
            {
                return LogoutAction();
            }
            return new ActionResult { Code = -1 };
        }

        public static bool LoginExpired()
        {
            // Idle minutes are rounded to the nearest whole number before comparison. With a
            // 5-minute timeout, 4.6 idle minutes rounds to 5 and counts as expired. The default of
            // long.MaxValue never expires.
            return LoginTimeoutInMinute <= Convert.ToInt64((DateTime.Now - LastActionTime).TotalMinutes);
        }

        public static ActionResult CheckPermission(string code)
        {
            var errMsg = "无此权限: " + code;
            if (User == null)
            {
                return new ActionResult { Code = -1, Message = errMsg };
            }

            // Roles are matched by Id, not Code. A missing user or role denies every code with the
            // same message.
            var role = RoleManager.Instance.Roles.FirstOrDefault(x => x.Id == User.RoleId);
            if (role == null || !role.HasPermission(code))
            {
                return new ActionResult { Code = -1, Message = errMsg };
            }

            return new ActionResult { Code = 0 };
        }

        /// <summary>
        /// Starts when the class is first touched, so the idle time counts from then until the
        /// first UpdateLastActionTime.
        /// </summary>
        public static DateTime LastActionTime { get; private set; } = DateTime.Now;

        public static long LoginTimeoutInMinute { get; set; } = long.MaxValue;

        public static void UpdateLastActionTime()
        {
            LastActionTime = DateTime.Now;
        }
    }
}
