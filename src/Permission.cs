/*
 * A node in the permission tree. Code identifies it, Sequence orders menu entries, and Children
 * holds sub-permissions.
 */
using System.Collections.Generic;

namespace SysaLix.Authority
{
    public class Permission
    {
        public string Code { get; set; }
        public string Name { get; set; }

        /// 菜单序号
        public int Sequence { get; set; }

        public List<Permission> Children { get; set; } = new List<Permission>();
    }
}
