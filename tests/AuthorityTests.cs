/*
 * Tests the startup scan and the proxy guard. The first test points Authority.WorkingDir at a
 * fresh temp folder holding a role.json. It checks that Init loads that one role and gathers the
 * permission codes under a single root. The second test builds GuardedForm proxies and calls their
 * methods against the database. It covers granted and denied calls, all-of and any-of permission
 * lists, an expired login, a thrown exception and the action log. Both tests change static state
 * in SessionManager, RoleManager and PermissionManager, and each resets part of it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SysaLix.Authority.AppService;
using SysaLix.Authority.DBContext;
using SysaLix.Authority.DynamicProxy;
using SysaLix.Authority.Entity;
using SysaLix.Common;
using Xunit;

namespace SysaLix.Authority.Tests
{
    public class AuthorityInitTests
    {
        [Fact]
        public void InitLoadsRoleFileAndGathersModulePermissions()
        {
            var workingDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workingDir);
            File.WriteAllText(Path.Combine(workingDir, "role.json"), "[{\"Code\":\"chief\",\"PermissionCodes\":\"Authority.EditRole\"}]");
            Authority.WorkingDir = workingDir;
            // Clears the gathered permissions first, so the single-root check below sees only what
            // this Init adds.
            PermissionManager.Instance.Permissions.Clear();
            // The test runner's assemblies carry attributes from others that the scan's
            // reflection-only context has not loaded.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

            Authority.Init();

            Assert.Equal("chief", Assert.Single(RoleManager.Instance.Roles).Code);
            var root = Assert.Single(PermissionManager.Instance.Permissions);
            Assert.Equal("Authority", root.Code);
            Assert.Equal(new[] { "Authority.ChangePassword", "Authority.EditRole", "Authority.SetPassword" }, root.Children.Select(x => x.Code));
            Directory.Delete(workingDir, true);
            // role.json replaced the role list with one role, so the built-in roles are restored
            // for later tests.
            RoleManager.Instance.InitSimpleRoles();
        }
    }

    public class GuardedForm : Form
    {
        /// <summary>
        /// Counts only method bodies that actually ran, so a denied call leaves it unchanged.
        /// </summary>
        public int Runs { get; private set; }

        [Permission("Authority.EditRole")]
        [ActionLog("编辑角色")]
        public virtual ActionResult EditRole(string tag)
        {
            Runs++;
            return new ActionResult { Message = tag };
        }

        [Permission("Authority.EditRole")]
        [ActionLog("出错")]
        public virtual ActionResult Fail(string tag) => throw new InvalidOperationException(tag);

        /// <summary>
        /// Two codes with no flag need all of them: the test shows that lacking "Nope" denies the
        /// call.
        /// </summary>
        [Permission("Nope", "Authority.EditRole")]
        public virtual ActionResult NeedsBoth() => Count();

        /// <summary>
        /// With false before the codes, any one code is enough; the test role holds
        /// Authority.EditRole, so this call runs.
        /// </summary>
        [Permission(false, "Nope", "Authority.EditRole")]
        public virtual ActionResult NeedsEither() => Count();

        private ActionResult Count()
        {
            Runs++;
            return new ActionResult();
        }
    }

    /// <summary>
    /// Records a denial instead of showing the blocking message box.
    /// </summary>
    public class RecordingPermissionInterceptor : PermissionInterceptor
    {
        public string Denied { get; private set; }

        /// <summary>
        /// Keeps only the last denied code, which the test reads after each denied call.
        /// </summary>
        protected override void UnauthorizedPermission(string permissionCode) => Denied = permissionCode;
    }

    public class ProxyTests
    {
        [Fact]
        public void GuardedMethodsRunOnlyWhenGrantedAndAreLogged()
        {
            RoleManager.Instance.InitSimpleRoles();
            DbContext.Init();
            // Adds a role with id -1 that grants only Authority.EditRole and points the session
            // user at it, so the permission checks read this role.
            RoleManager.Instance.Roles.Add(new Role { Id = -1, Code = "editor", PermissionCodes = "Authority.EditRole" });
            SessionManager.User = new User { Id = 77, RoleId = -1 };
            var permission = new RecordingPermissionInterceptor();
            var form = Authority.CreateProxyForm<GuardedForm>(new BaseProxyInterceptor[] { permission, new ActionLogInterceptor() });
            var tag = Guid.NewGuid().ToString("N");

            Assert.True(form.EditRole(tag).Success);
            // The action-log interceptor wrote a row by user 77 whose content starts with the tag
            // the call received and returned.
            Assert.True(new OperationLogRepository().Exist(x => x.Content.StartsWith(tag) && x.CreateUser == 77));
            // The method's own exception reaches the caller unchanged through both interceptors.
            Assert.Equal(tag, Assert.Throws<InvalidOperationException>(() => form.Fail(tag)).Message);
            Assert.Null(form.NeedsBoth());
            Assert.Equal("Nope", permission.Denied);
            Assert.True(form.NeedsEither().Success);
            // Runs is 2: EditRole and NeedsEither ran, NeedsBoth was denied, and Fail threw before
            // counting anything.
            Assert.Equal(2, form.Runs);

            // A zero timeout makes the login count as expired, and a hook that returns false stops
            // the call, so it gives null. Both settings are set back right after.
            SessionManager.LoginTimeoutInMinute = 0;
            BasePermissionInterceptor.LoginExpiredAction = () => false;
            Assert.Null(form.NeedsEither());
            BasePermissionInterceptor.LoginExpiredAction = null;
            SessionManager.LoginTimeoutInMinute = long.MaxValue;

            // A user of the first built-in role, which the denial below shows lacks
            // Authority.EditRole; Runs stays at 2.
            SessionManager.User = new User { Id = 78, RoleId = RoleManager.Instance.Roles[0].Id };
            Assert.Null(form.EditRole(tag));
            Assert.Equal("Authority.EditRole", permission.Denied);
            Assert.Equal(2, form.Runs);

            // The overload that takes an instance and no interceptor list still writes the action
            // log, as the row for user 78 shows.
            var logged = Authority.CreateProxyForm(new GuardedForm());
            logged.EditRole(tag + "x");
            Assert.True(new OperationLogRepository().Exist(x => x.Content.StartsWith(tag + "x") && x.CreateUser == 78));
            SessionManager.User = null;
        }
    }
}
