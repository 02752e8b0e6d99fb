using SqlSugar;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// 数据库访问接口
    /// </summary>
    public interface IDataBase
    {
        /// <summary>
        /// 数据库访问
        /// </summary>
        SqlSugarClient Db { get;}

        /// <summary>
        /// 开启事务
        /// </summary>
        void BeginTran();

        /// <summary>
        /// 提交事务
        /// </summary>
        void CommitTran();

        /// <summary>
        /// 回滚事务
        /// </summary>
        void RollbackTran();
    }
}
