/*
 * Generation hook that limits proxying to methods carrying PermissionAttribute or
 * ActionLogAttribute. Members that Castle cannot proxy are reported at Debug level.
 */
using Castle.DynamicProxy;
using SysaLix.Log;
using System;
using System.Linq;
using System.Reflection;

namespace SysaLix.Authority.DynamicProxy
{
    [Serializable]
    public class ProxyGenerationHook : IProxyGenerationHook
    {
        public void MethodsInspected()
        {
        }

        public void NonProxyableMemberNotification(Type type, MemberInfo memberInfo)
        {
            LoggerHelper.Debug("ProxyGenerationHook " + type.FullName + " " + memberInfo.Name + " Not Visual!");
        }

        public bool ShouldInterceptMethod(Type type, MethodInfo methodInfo)
        {
            var customAttributes = methodInfo.GetCustomAttributes(false);
            // A method with no attributes at all is rejected without scanning.
            if (customAttributes.Length == 0)
            {
                return false;
            }

            return customAttributes.Any(x => x is PermissionAttribute || x is ActionLogAttribute);
        }
    }
}
