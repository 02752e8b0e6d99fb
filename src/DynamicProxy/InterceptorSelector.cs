/*
 * Chooses interceptors for each proxied method from the attributes on it. Non-public methods get
 * none. PermissionAttribute adds the permission interceptors first, and ActionLogAttribute then
 * adds the log interceptors. Because of that order, a denied call never reaches logging. Only
 * interceptors that were passed in can be selected.
 */
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public class InterceptorSelector : IInterceptorSelector
    {
        public IInterceptor[] SelectInterceptors(Type type, MethodInfo method, IInterceptor[] interceptors)
        {
            if (!method.IsPublic)
            {
                return new IInterceptor[] { };
            }
            List<IInterceptor> selectedInterceptors = new();
            object[] customAttributes = method.GetCustomAttributes(false);
            if (customAttributes.OfType<PermissionAttribute>().Any())
            {
                // ProxyContainer's default set holds only an ActionLogInterceptor, so a permission
                // check happens only when the caller supplies a BasePermissionInterceptor.
                selectedInterceptors.AddRange(interceptors.Where(x => x is BasePermissionInterceptor));
            }
            if (customAttributes.OfType<ActionLogAttribute>().Any())
            {
                selectedInterceptors.AddRange(interceptors.Where(x => x is ActionLogInterceptor));
            }
            return selectedInterceptors.ToArray();
        }
    }
}
