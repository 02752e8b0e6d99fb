using SysaLix.Common;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// 应用服务基础接口
    /// </summary>
    public interface IApplicationService
    {
    }

    /// <summary>
    /// 应用服务接口
    /// </summary>
    /// <typeparam name="TEntity">实体类型</typeparam>
    /// <typeparam name="TKey">主键类型</typeparam>
    public interface IApplicationService<TEntity, TKey> : IApplicationService where TEntity : class, IEntityBase<TKey>
    {
        /// <summary>
        /// 加载实体
        /// </summary>
        /// <param name="id">主键</param>
        ActionResult<TEntity> Load(TKey id);

        /// <summary>
        /// 保存
        /// </summary>
        ActionResult Save(TEntity entity);

        /// <summary>
        /// 删除
        /// </summary>
        bool Delete(TKey id);

        /// <summary>
        /// 批量删除
        /// </summary>
        bool Delete(TKey[] ids);
    }
}
