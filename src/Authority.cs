/*
 * Wraps WinForms forms and user controls in Castle DynamicProxy proxies through the ProxyContainer
 * singleton, and at startup builds the permission catalogue. Init loads roles from a JSON file
 * under WorkingDir, then scans the application's base directory for assemblies carrying
 * PermissionManagerAttribute. In each such assembly it creates every class that implements
 * IPermissionService and collects its permissions. The collected list is appended to
 * PermissionManager only after no top-level Code has been found twice.
 */
using SysaLix.Authority.DynamicProxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SysaLix.Authority
{
    public static class Authority
    {
        public static string WorkingDir { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

        /// <summary>
        /// Unlike the other factories, this one proxies an existing object, and TClass only has to
        /// be a class. Calls go through the proxy to classInstance.
        /// </summary>
        public static TClass CreateProxyForm<TClass>(TClass classInstance) where TClass : class
        {
            // The null becomes a null interceptor array, which ProxyContainer replaces with its
            // shared ActionLogInterceptor.
            return ProxyContainer.Instance.CreateClassProxyWithTarget(classInstance, null);
        }

        public static TClass CreateProxyForm<TClass>(BaseProxyInterceptor[] interceptors, params object[] constructorArguments) where TClass : Form
        {
            return ProxyContainer.Instance.CreateClassProxy<TClass>(interceptors, constructorArguments);
        }

        public static TClass CreateProxyUserControl<TClass>(params object[] constructorArguments) where TClass : UserControl
        {
            // Naming propertyAction binds this call to the three-parameter overload below. Without
            // it, the call could resolve back to this params overload.
            return CreateProxyUserControl<TClass>(propertyAction: null, null, constructorArguments);
        }

        public static TClass CreateProxyUserControl<TClass>(Action<TClass> propertyAction, BaseProxyInterceptor[] interceptors, params object[] constructorArguments) where TClass : UserControl
        {
            var control = ProxyContainer.Instance.CreateClassProxy<TClass>(interceptors, constructorArguments);
            // Runs on the finished proxy after its constructor, so the caller can set properties
            // before the control is handed out.
            propertyAction?.Invoke(control);
            return control;
        }

        public static void Init()
        {
            // If role.json is missing or unreadable, RoleManager falls back to its three built-in
            // roles, so startup continues.
            RoleManager.Instance.LoadFromFile(Path.Combine(WorkingDir, RoleManager.Instance.DefaultFilename));
            GetModulePermissions();
        }

        public static void GetModulePermissions()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            var customLibType = typeof(PermissionManagerAttribute).FullName;
            // Only the top directory is searched, and the extension test is case-sensitive, so a
            // file ending in ".DLL" is not matched.
            var files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                .Where(x => x.EndsWith(".exe") || x.EndsWith(".dll")).ToArray();

            var modules = new List<Permission>();

            foreach (var file in files)
            {
                // A non-.NET file throws BadImageFormatException from the reflection-only load and
                // is skipped. ArgumentException is rethrown, and any other exception is not caught
                // here.
                try
                {
                    //判断是否权限模块
                    var assembly = Assembly.ReflectionOnlyLoadFrom(file);
                    // The attribute is matched by full type name because types seen through the
                    // reflection-only load are not the same Type objects as typeof(...) in this
                    // assembly.
                    if (assembly.GetCustomAttributesData().Select(x => x.AttributeType.FullName).ToArray().All(x => x != customLibType))
                        continue;

                    // The assembly is loaded again by name into the normal context so that its
                    // types can be instantiated.
                    var types = Assembly.Load(assembly.FullName).GetTypes();
                    foreach (var item in types)
                    {
                        if (item.IsInterface)
                            continue;

                        var interfaceTypes = item.GetInterfaces();
                        foreach (var interfaceType in interfaceTypes)
                        {
                            if (interfaceType != typeof(IPermissionService))
                                continue;

                            // The type is created through its parameterless constructor, so an
                            // internal implementation such as PermissionService is found as well.
                            // GetPermissions is then invoked by reflection.
                            var obj = Activator.CreateInstance(item);
                            var method = item.GetMethod("GetPermissions");
                            // If GetPermissions returns null, AddRange throws
                            // ArgumentNullException, which the ArgumentException clause rethrows.
                            var result = method.Invoke(obj, null) as List<Permission>;
                            modules.AddRange(result);
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                }
                catch (ArgumentException)
                {
                    throw;
                }

                // The check runs after each file over everything gathered so far, comparing
                // top-level Codes only. For example, two modules that both return a root
                // "Authority" make it throw before anything reaches PermissionManager.
                if (modules.Count > 0)
                {
                    //检查重复模块代码
                    var duplicateModules = modules.GroupBy(i => i.Code).Where(g => g.Count() > 1);
                    if (duplicateModules != null && duplicateModules.Count() >= 1)
                    {
                        throw new Exception("存在重复模块代码！");
                    }
                }
            }
            //添加权限配置
            PermissionManager.Instance.Permissions.AddRange(modules);
        }
    }
}
