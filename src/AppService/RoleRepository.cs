/*
 * A repository for Role rows that takes all its behavior from RepositoryBase.
 */
using SysaLix.Authority.DBContext;
using SysaLix.Authority.Entity;

namespace SysaLix.Authority.AppService
{
    public class RoleRepository : RepositoryBase<Role>, IRoleRepository
    {
    }
}
