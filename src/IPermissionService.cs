using System.Collections.Generic;

namespace SysaLix.Authority
{
    /// <summary>
    /// 查询所有权限码
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// 返回权限码
        /// </summary>
        List<Permission> GetPermissions();
    }
}
