/*
 * A role: its code and name, its granted permission codes, and who created it and last changed it,
 * and when.
 */
using System;
using System.Linq;
using SysaLix.Authority.Domain;

namespace SysaLix.Authority.Entity
{
    /// <summary>
    /// 角色; PermissionCodes holds the granted permission codes, separated by commas.
    /// </summary>
    public class Role : IEntityBase<int>, ICreateEntity<int>, IModifyEntity<int>
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string PermissionCodes { get; set; }

        public int CreateUser { get; set; }

        public DateTime CreateTime { get; set; }

        public int ModifyUser { get; set; }

        public DateTime ModifyTime { get; set; }

        public bool HasPermission(string code)
        {
            // Each piece is trimmed, so "A, B" grants B. A null list is read as empty, and
            // matching is exact and case-sensitive.
            return (PermissionCodes ?? string.Empty).Split(',').Any(x => x.Trim() == code);
        }
    }
}
