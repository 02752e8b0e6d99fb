using System;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// Creation audit fields, keyed by user id type.
    /// </summary>
    public interface ICreateEntity<TKey>
    {
        /// <summary>
        /// 创建人
        /// </summary>
        TKey CreateUser { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        DateTime CreateTime { get; set; }
    }
}
