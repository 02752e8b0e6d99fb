using SysaLix.Authority.DBContext;
using SysaLix.Authority.Entity;
using SysaLix.Log;
using System;

namespace SysaLix.Authority
{
    /// <summary>
    /// Writes one OperationLog row a message, made by the logged-in user (0 when nobody is logged
    /// in); a row that cannot be written goes to LoggerHelper instead.
    /// </summary>
    public static class DbLogger
    {
        public static void Info(string message)
        {
            Write(message);
        }

        public static void Error(string message, Exception exception)
        {
            Write(message);
        }

        private static void Write(string content)
        {
            try
            {
                DbContext.OperationLog.Insert(new OperationLog
                {
                    Content = content,
                    CreateUser = SessionManager.User?.Id ?? 0,
                    CreateTime = DateTime.Now
                });
            }
            catch (Exception ex)
            {
                LoggerHelper.Error("写入操作日志失败: " + content, ex);
            }
        }
    }
}
