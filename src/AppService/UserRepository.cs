/*
 * A User repository with RepositoryBase behavior and its own transactions; SearchAll throws
 * NotSupportedException.
 */
using System;
using SysaLix.Authority.DBContext;
using SysaLix.Authority.Entity;

namespace SysaLix.Authority.AppService
{
    public class UserRepository : RepositoryBase<User>, IUserRepository
    {
        public void SearchAll()
        {
            throw new NotSupportedException();
        }
    }
}
