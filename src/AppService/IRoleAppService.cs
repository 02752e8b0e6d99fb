/*
 * Declares the application-service and repository contracts for roles, users and operation logs.
 * The user repository also exposes IDataBase, so its callers can run transactions, and the user
 * service follows the generic Load/Save/Delete contract keyed by int.
 */
using System.Collections.Generic;
using SysaLix.Authority.Domain;
using SysaLix.Authority.Entity;

namespace SysaLix.Authority.AppService
{
    public interface IRoleAppService
    {
        /// <summary>
        /// 获取菜单和权限码
        /// </summary>
        IReadOnlyList<MenuRightDto> GetMenuRights();
    }

    public interface IUserRepository : IRepository<User>, IDataBase
    {
        void SearchAll();
    }

    public interface IRoleRepository : IRepository<Role>
    {
    }

    public interface IOperationLogRepository : IRepository<OperationLog>
    {
    }

    public interface IUserAppService : IApplicationService<User, int>
    {
    }
}
