/*
 * Marks this assembly with PermissionManagerAttribute so the startup scan finds it.
 * PermissionService then contributes one root "Authority" permission with three children whose
 * Sequence values step by 100.
 */
using System.Collections.Generic;

[assembly: SysaLix.Authority.DynamicProxy.PermissionManager("Authority")]

namespace SysaLix.Authority
{
    /// <summary>
    /// Created by reflection in Authority.GetModulePermissions, which is why it can stay internal.
    /// </summary>
    internal class PermissionService : IPermissionService
    {
        public List<Permission> GetPermissions()
        {
            var authorityPermission = new Permission { Code = "Authority", Name = "权限", Sequence = 0 };
            var changePassword = new Permission { Code = "Authority.ChangePassword", Name = "密码修改", Sequence = 100 };
            var editRole = new Permission { Code = "Authority.EditRole", Name = "权限设置", Sequence = 200 };
            var setPassword = new Permission { Code = "Authority.SetPassword", Name = "密码设置", Sequence = 300 };

            authorityPermission.Children.Add(changePassword);
            authorityPermission.Children.Add(editRole);
            authorityPermission.Children.Add(setPassword);

            return new List<Permission> { authorityPermission };
        }
    }
}
