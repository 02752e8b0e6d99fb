/*
 * One operation-log row: the message, the id of the user who acted, and the time it was written.
 */
using System;
using SysaLix.Authority.Domain;

namespace SysaLix.Authority.Entity
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperationLog : IEntityBase<int>, ICreateEntity<int>
    {
        public int Id { get; set; }

        public string Content { get; set; }

        public int CreateUser { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
