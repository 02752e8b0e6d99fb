/*
 * Logs calls to methods marked with ActionLogAttribute. When the target throws, the error goes to
 * LoggerHelper, and also to DbLogger if LogToDb is set, before the exception is rethrown. When the
 * call returns normally, something is logged only if the return value is an ActionResult. Its
 * Success flag chooses Info or Error logging. The elapsed time is measured from _startTime, which
 * the base Intercept sets.
 */
using Castle.DynamicProxy;
using SysaLix.Common;
using SysaLix.Log;
using System;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public class ActionLogInterceptor : BaseProxyInterceptor
    {
        /// <summary>
        /// Exceptions are logged and then passed on to the caller.
        /// </summary>
        protected override void OnNextProceed(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();
            }
            catch (Exception ex)
            {
                // The attribute is looked up only on failure, so the log line is written even for
                // methods without ActionLogAttribute, with an empty content prefix.
                var actionLog = GetMethodAttribute<ActionLogAttribute>(invocation);
                LoggerHelper.Error($"{actionLog?.Content} DynamicProxy Interceptor OnNextProceed {invocation.InvocationTarget.GetType().Name}, Method: {invocation.Method?.Name},  Error: {ex.Message}", ex);

                if (actionLog != null && actionLog.LogToDb)
                {
                    DbLogger.Error($"{actionLog.Content} 出错: {ex.Message}", ex);
                }
                // A bare throw keeps the original stack trace. Because the exception leaves
                // Intercept, AfterProceed is not called for this invocation.
                throw;
            }
        }

        protected override void AfterProceed(IInvocation invocation)
        {
            var result = invocation.ReturnValue;
            var actionLog = GetMethodAttribute<ActionLogAttribute>(invocation);
            if (actionLog == null)
                return;

            // Any other return value, including none from a void method, produces no log entry.
            if (result is ActionResult actionResult)
            {
                // _startTime is a field of a shared interceptor, so calls on other threads
                // overwrite each other's timing.
                var timeSpan = DateTime.Now - _startTime;
                // If the result carries its own Message, that text is logged with the elapsed
                // time. Otherwise a message is built from the attribute content, target type,
                // method name and return value.
                var message = string.IsNullOrEmpty(actionResult.Message) ? $"{actionLog.Content}DynamicProxy Interceptor AfterProceed {invocation.InvocationTarget.GetType().Name},Method:{invocation.Method?.Name},ReturnValue:{result} ElaspedTime: {timeSpan}" :
                    $"{actionResult.Message} ElapsedTime(ms):{timeSpan}";
                if (actionResult.Success)
                {
                    LoggerHelper.Info(message);
                    if (actionLog.LogToDb)
                        DbLogger.Info(message);
                }
                else
                {
                    LoggerHelper.Error(message, actionResult.Exception);
                    if (actionLog.LogToDb)
                        DbLogger.Error(message, actionResult.Exception);
                }
            }
        }
    }
}
