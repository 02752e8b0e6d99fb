/*
 * A repository for OperationLog rows that takes all its behavior from RepositoryBase.
 */
using SysaLix.Authority.DBContext;
using SysaLix.Authority.Entity;

namespace SysaLix.Authority.AppService
{
    public class OperationLogRepository : RepositoryBase<OperationLog>, IOperationLogRepository
    {
    }
}
