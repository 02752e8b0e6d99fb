/*
 * Operation kinds, login and logout, each tagged with a Description attribute.
 */
using System.ComponentModel;

namespace SysaLix.Authority.Entity
{
    public enum OperationType
    {
        [Description("登录")]
        Login = 0,
        [Description("注销")]
        Logout = 1
    }
}
