using System;

namespace SysaLix.Authority.Domain
{
    /// <summary>
    /// Modification audit fields, keyed by user id type.
    /// </summary>
    public interface IModifyEntity<TKey>
    {
        /// <summary>
        /// 修改人
        /// </summary>
        TKey ModifyUser { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        DateTime ModifyTime { get; set; }
    }
}
