/*
 * Base for every interceptor here. Intercept runs BeforeProceed, then OnNextProceed, then
 * AfterProceed, and subclasses override whichever step they need. A false result from
 * BeforeProceed ends the call before the target runs. _startTime records when the current
 * interception began, so AfterProceed overrides can measure duration.
 */
using Castle.DynamicProxy;
using System;
using System.Linq;
using System.Reflection;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public abstract class BaseProxyInterceptor : MarshalByRefObject, IInterceptor
    {
        protected DateTime _startTime = DateTime.Now;

        public virtual void Intercept(IInvocation invocation)
        {
            var startTime = DateTime.Now;
            // The local copy is kept so it can be restored after the target returns.
            _startTime = startTime;
            if (!BeforeProceed(invocation))
            {
                return;
            }
            OnNextProceed(invocation);
            // A nested call through this interceptor has moved _startTime on.
            _startTime = startTime;
            AfterProceed(invocation);
        }

        protected virtual bool BeforeProceed(IInvocation invocation)
        {
            return true;
        }

        /// <summary>
        /// By default exceptions from the target reach the caller, and AfterProceed is skipped.
        /// </summary>
        protected virtual void OnNextProceed(IInvocation invocation)
        {
            invocation.Proceed();
        }

        protected virtual void AfterProceed(IInvocation invocation)
        {
        }

        protected T GetMethodAttribute<T>(IInvocation invocation) where T : Attribute
        {
            // Attributes are read from the target's method when the proxy has a target, and
            // otherwise from the intercepted method. Because inherit is false, attributes declared
            // only on a base method are not seen.
            return (invocation.MethodInvocationTarget != null ? invocation.MethodInvocationTarget : invocation.Method).GetCustomAttributes(false).OfType<T>().FirstOrDefault();
        }
    }
}
