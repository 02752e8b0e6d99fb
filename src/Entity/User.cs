/*
 * A login account: username, display name, password, the id of its role, and audit fields. The two
 * constants are the default admin's username and password, which the example signs in with.
 */
using System;
using SysaLix.Authority.Domain;

namespace SysaLix.Authority.Entity
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User : IEntityBase<int>, ICreateEntity<int>, IModifyEntity<int>
    {
        public const string DefaultAdminUsername = "admin";

        public const string DefaultPassword = "123456";

        public int Id { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public int RoleId { get; set; }

        public int CreateUser { get; set; }

        public DateTime CreateTime { get; set; }

        public int ModifyUser { get; set; }

        public DateTime ModifyTime { get; set; }
    }
}
