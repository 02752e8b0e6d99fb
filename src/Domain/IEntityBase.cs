using SqlSugar;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// 实体基本接口
    /// </summary>
    public interface IEntityBase<TKey>
    {
        /// <summary>
        /// 编号
        /// </summary>
        TKey Id { get; set; }
    }
}
