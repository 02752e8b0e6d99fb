/*
 * Tests the shared role, permission and session singletons through their public calls, so each
 * test first puts the state it needs in place and several put it back at the end. Role tests save
 * to a temp file and load it back, and check which role stays current after good and bad switches.
 * The password test drives the password dialog with two timers that act while SwitchToRole is
 * still waiting for an answer. Permission tests save a two-level tree and load it back, and check
 * that a bad file empties it. Session tests cover the login and logout hooks, permission lookup
 * through the user's role id, and the idle timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SysaLix.Authority.Entity;
using SysaLix.Authority.Forms;
using SysaLix.Common;
using Xunit;

// RoleManager, PermissionManager and SessionManager are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysaLix.Authority.Tests
{
    public class RoleManagerTests
    {
        [Fact]
        public void SavedRolesLoadBackAndSwitchWithoutPassword()
        {
            var file = Path.GetTempFileName();
            var manager = RoleManager.Instance;
            // Resets the list to admin, engineer and operator, so the guest added next comes
            // fourth.
            manager.InitSimpleRoles();
            manager.Roles.Add(new SimpleRole { Id = 7, Code = "guest", Name = "访客", PermissionCodes = "A,B", EncryptedPassword4Switch = "abc" });
            manager.SaveToFile(file);

            // The asserts after this show that loading replaces the list: built-ins first, then
            // guest, and guest is still a SimpleRole with its password and permissions kept.
            manager.LoadFromFile(file);

            Assert.Equal(new[] { "admin", "engineer", "operator", "guest" }, manager.Roles.Select(x => x.Code));
            var guest = Assert.IsType<SimpleRole>(manager.GetRoleByCode("guest"));
            Assert.Equal("abc", guest.EncryptedPassword4Switch);
            // PermissionCodes is a comma-separated list, so "A,B" grants "B".
            Assert.True(guest.HasPermission("B"));
            Assert.True(manager.SwitchToRole("engineer"));
            Assert.Equal("engineer", manager.CurrentRole.Code);
            // An unknown code returns false and leaves the current role as it was.
            Assert.False(manager.SwitchToRole("nobody"));
            Assert.Equal("engineer", manager.CurrentRole.Code);
            File.Delete(file);
        }

        [Fact]
        public void PasswordRoleSwitchesOnlyAfterTheRightPassword()
        {
            var manager = RoleManager.Instance;
            manager.InitSimpleRoles();
            // Starts from operator so the failed switch at the end can be checked against a known
            // role.
            manager.SwitchToRole("operator");
            // This role has a switch password; the test expects "secret" to be accepted and
            // "wrong" to be refused.
            manager.Roles.Add(new SimpleRole { Code = "locked", Name = "锁定", EncryptedPassword4Switch = "5EF50BDFAEBA5BE9DABDC9804099A663" });
            // Typed into the dialog in turn; null presses Cancel. A second timer closes the message
            // box that a wrong password brings, while the first waits in it.
            var typed = new Queue<string>(new[] { "wrong", "secret", null });
            // Set when "secret" is about to be typed, which only happens if the dialog stayed open
            // after "wrong" was refused.
            var stayedOpen = false;
            // These timers tick while SwitchToRole is still waiting in the dialog; the test
            // depends on that to type the answers.
            using var typist = new Timer { Interval = 100 };
            using var closer = new Timer { Interval = 100 };
            typist.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.OfType<FrmVerifyPassword>().FirstOrDefault();
                // Ticks before the dialog opens, or after all answers are used, do nothing.
                if (dialog == null || typed.Count == 0) return;
                stayedOpen |= typed.Count == 2;
                var text = typed.Dequeue();
                if (text == null)
                {
                    ((Button)dialog.CancelButton).PerformClick();
                    return;
                }
                // The dialog must hold exactly one TextBox, or Single throws.
                dialog.Controls.OfType<TextBox>().Single().Text = text;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            closer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x is not FrmVerifyPassword)?.Close();
            typist.Start();
            closer.Start();

            // "wrong" is refused, the dialog stays open, and "secret" is then accepted, so the
            // call returns true.
            Assert.True(manager.SwitchToRole("locked"));
            Assert.True(stayedOpen);
            Assert.Equal("locked", manager.CurrentRole.Code);
            manager.SwitchToRole("operator");
            // This attempt takes the queued null and presses Cancel, so the switch fails and
            // operator stays current.
            Assert.False(manager.SwitchToRole("locked"));
            Assert.Equal("operator", manager.CurrentRole.Code);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("null")]
        [InlineData("{ not json")]
        public void MissingOrBadFileGivesBuiltInRoles(string content)
        {
            // A fresh name in the temp folder, so the null case loads a file that does not exist.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            if (content != null) File.WriteAllText(file, content);

            RoleManager.Instance.LoadFromFile(file);

            // A missing file, a JSON null and malformed JSON all fall back to the three built-in
            // roles.
            Assert.Equal(new[] { "admin", "engineer", "operator" }, RoleManager.Instance.Roles.Select(x => x.Code));
            File.Delete(file);
        }
    }

    public class PermissionManagerTests
    {
        [Fact]
        public void TreeIsSavedAndLoadedAndBadFileEmptiesIt()
        {
            var file = Path.GetTempFileName();
            var manager = PermissionManager.Instance;
            // Cleared so entries left by earlier tests cannot break the Single check below.
            manager.Permissions.Clear();
            var tree = new Permission { Code = "M", Children = { new Permission { Code = "M.A", Sequence = 100 }, new Permission { Code = "M.B", Sequence = 200 } } };
            manager.Permissions.Add(tree);
            manager.SaveToFile(file);
            manager.Permissions.Clear();

            manager.LoadFromFile(file);

            var root = Assert.Single(manager.Permissions);
            Assert.Equal("M", root.Code);
            Assert.Equal(new[] { "M.A", "M.B" }, root.Children.Select(x => x.Code));
            Assert.Equal(new[] { 100, 200 }, root.Children.Select(x => x.Sequence));

            // A JSON null empties the list instead of keeping the tree loaded before.
            File.WriteAllText(file, "null");
            manager.LoadFromFile(file);
            Assert.Empty(manager.Permissions);
            File.Delete(file);
        }
    }

    public class SessionManagerTests
    {
        [Fact]
        public void LoginGoesThroughTheHostsHooks()
        {
            // With no hooks set, both calls return Code -1.
            SessionManager.LoginAction = null;
            SessionManager.LogoutAction = null;
            Assert.Equal(-1, SessionManager.LoginUser("a", "b").Code);
            Assert.Equal(-1, SessionManager.LogoutUser().Code);

            // Code 0 counts as Success, and a default ActionResult counts as Success too.
            SessionManager.LoginAction = (name, password) => new ActionResult { Code = name == "a" && password == "b" ? 0 : -1 };
            SessionManager.LogoutAction = () => new ActionResult();
            Assert.True(SessionManager.LoginUser("a", "b").Success);
            Assert.False(SessionManager.LoginUser("a", "x").Success);
            Assert.True(SessionManager.LogoutUser().Success);
        }

        [Fact]
        public void PermissionFollowsTheUsersRoleById()
        {
            RoleManager.Instance.Roles.Clear();
            // The space after the comma does not stop "X.B" from matching, and "X" on its own is
            // not granted by "X.A".
            RoleManager.Instance.Roles.Add(new Role { Id = 5, Code = "r", PermissionCodes = "X.A, X.B" });

            SessionManager.User = null;
            Assert.Equal("无此权限: X.A", SessionManager.CheckPermission("X.A").Message);
            SessionManager.User = new User { RoleId = 5 };
            Assert.True(SessionManager.CheckPermission("X.B").Success);
            Assert.False(SessionManager.CheckPermission("X").Success);
            // No role has id 6, so the check fails.
            SessionManager.User = new User { RoleId = 6 };
            Assert.False(SessionManager.CheckPermission("X.A").Success);
            SessionManager.User = null;
            // Puts the built-in roles back for other tests.
            RoleManager.Instance.InitSimpleRoles();
        }

        [Fact]
        public void SessionExpiresOnlyAfterTheTimeout()
        {
            SessionManager.UpdateLastActionTime();
            // Right after an action the session has not expired.
            Assert.False(SessionManager.LoginExpired());
            SessionManager.LoginTimeoutInMinute = 5;
            Assert.False(SessionManager.LoginExpired());
            // A zero timeout counts as expired at once.
            SessionManager.LoginTimeoutInMinute = 0;
            Assert.True(SessionManager.LoginExpired());
            // A timeout this large never runs out, so later tests are not logged out.
            SessionManager.LoginTimeoutInMinute = long.MaxValue;
        }
    }
}
