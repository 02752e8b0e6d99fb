/*
 * Exercises the database layer end to end: seeding on init, the SqlMerge script step, the user
 * service's unique-name rule, repository queries with paging and ordering, transactions, SQL error
 * logging and switching the connection string. The constructor resets the roles and runs
 * DbContext.Init before every test, so each test starts with the built-in roles and the tables in
 * place. Rows a test adds carry a random name or tag, and the test deletes them again.
 */
using System;
using System.IO;
using System.Linq;
using SysaLix.Authority.AppService;
using SysaLix.Authority.DBContext;
using SysaLix.Authority.Domain;
using SysaLix.Authority.Entity;
using Xunit;

namespace SysaLix.Authority.Tests
{
    /// <summary>
    /// Against the MariaDB database named by App.config, which .ci/run creates.
    /// </summary>
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            RoleManager.Instance.InitSimpleRoles();
            DbContext.Init();
        }

        /// <summary>
        /// "u" plus the first 12 hex digits of a new GUID: 13 characters, so names from different
        /// tests do not clash.
        /// </summary>
        private static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12);

        [Fact]
        public void InitSeedsEmptyTablesRunsSqlMergeAndReloadsRoles()
        {
            new UserRepository().Delete(x => true);
            new RoleRepository().Delete(x => true);
            RoleManager.Instance.InitSimpleRoles();
            // Removing the first built-in role makes the seed fail. The Exist check after the
            // throw shows that no role row was left behind.
            RoleManager.Instance.Roles.RemoveAt(0);
            Assert.ThrowsAny<InvalidOperationException>(() => DbContext.CodeFirstForMergeDefaultData(true));
            Assert.False(new RoleRepository().Exist(x => true));
            RoleManager.Instance.InitSimpleRoles();
            // Dropping the view first means the view used at the end can only have come from the
            // script.
            DbContext.Db.Ado.ExecuteCommand("DROP VIEW IF EXISTS RoleCodes");
            var sqlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlMerge", "TestView.sql");
            File.WriteAllText(sqlFile, "CREATE OR REPLACE VIEW RoleCodes AS SELECT Code FROM Role\nGO\n");
            try
            {
                // Init runs the files in SqlMerge under the base folder, including the script just
                // written.
                DbContext.Init();
            }
            finally
            {
                // Deleted in finally, so a failed Init leaves no script behind for later runs.
                File.Delete(sqlFile);
            }

            var roles = new RoleRepository().GetList();
            // Seeding wrote the three built-in roles in this order, and RoleManager now holds them
            // with their database ids.
            Assert.Equal(new[] { "admin", "engineer", "operator" }, roles.Select(x => x.Code));
            Assert.Equal(roles.Select(x => x.Id), RoleManager.Instance.Roles.Select(x => x.Id));
            var admin = Assert.Single(new UserRepository().GetList());
            Assert.Equal(User.DefaultAdminUsername, admin.Username);
            Assert.Equal(roles[0].Id, admin.RoleId);
            // Expects 3, one per seeded role, which proves the view exists and reads from Role.
            Assert.Equal(3, DbContext.Db.Ado.ExecuteCommand("UPDATE RoleCodes SET Code = Code"));
        }

        [Fact]
        public void UserServiceCreatesUpdatesAndDeletes()
        {
            var service = new UserAppService();
            // Load(0) gives a new, unsaved user with id 0 rather than null; a deleted id gives
            // null data instead.
            var user = service.Load(0).Data;
            Assert.Equal(0, user.Id);
            user.Username = NewName();
            user.Password = "p";

            Assert.True(service.Save(user).Success);
            // Save wrote the id the database generated back into the user.
            Assert.NotEqual(0, user.Id);
            var twin = new User { Username = user.Username };
            // A new user with a taken username is refused with this message. Below, renaming an
            // existing user to a taken name also fails, while a free name updates the row.
            Assert.Equal("用户名称:" + user.Username + "已存在!", service.Save(twin).Message);

            var other = new User { Username = NewName() };
            Assert.True(service.Save(other).Success);
            other.Username = user.Username;
            Assert.False(service.Save(other).Success);
            other.Username = NewName();
            other.Name = "改名";
            Assert.True(service.Save(other).Success);
            Assert.Equal("改名", service.Load(other.Id).Data.Name);

            Assert.True(service.Delete(user.Id));
            Assert.Null(service.Load(user.Id).Data);
            // Deleting an id that no longer exists returns false.
            Assert.False(service.Delete(user.Id));
            Assert.True(service.Delete(other.Id));
        }

        [Fact]
        public void RepositoryQueriesPagesUpdatesAndDeletes()
        {
            var tag = NewName();
            var repository = new OperationLogRepository();
            // Five rows inserted as a list and one on its own. CreateUser runs from 1 to 6, and
            // each content is the tag followed by its number.
            Assert.True(repository.Insert(Enumerable.Range(1, 5).Select(i => new OperationLog { Content = tag + i, CreateUser = i }).ToList()));
            Assert.True(repository.Insert(new OperationLog { Content = tag + 6, CreateUser = 6 }));
            var logs = repository.GetList(x => x.Content.StartsWith(tag));
            Assert.Equal(6, logs.Count);

            // Page 2 with size 4, ordered by CreateUser descending: page 1 holds 6, 5, 4 and 3, so
            // page 2 holds 2 and 1.
            var page = repository.GetPageList(x => x.Content.StartsWith(tag), new PageInfo { PageIndex = 2, PageSize = 4 }, x => x.CreateUser, PageOrderBy.Desc);
            Assert.Equal(new[] { 2, 1 }, page.Select(x => x.CreateUser));
            // Without an order only the count is checked: 4 of the 6 rows.
            Assert.Equal(4, repository.GetPageList(x => x.Content.StartsWith(tag), new PageInfo { PageIndex = 1, PageSize = 4 }).Count);
            // GetFirst orders by the second expression, which is 0 for the tag+6 row and 1 for the
            // rest, so that row comes first.
            Assert.Equal(tag + 6, repository.GetFirst(x => x.Content.StartsWith(tag), x => x.Content == tag + 6 ? 0 : 1).Content);
            Assert.Equal(tag + 3, repository.GetById(logs[2].Id).Content);
            Assert.True(repository.Exist(x => x.Content == tag + 3));

            logs[0].Content = tag + "a";
            logs[1].Content = tag + "b";
            Assert.True(repository.Update(logs[0]));
            Assert.True(repository.Update(logs.Skip(1).Take(1).ToList()));
            Assert.Equal(tag + "b", repository.GetById(logs[1].Id).Content);

            // The cast to object picks the delete-by-id overload instead of delete-by-entity.
            Assert.True(repository.Delete((object)logs[0].Id));
            Assert.True(repository.Delete(logs[1]));
            Assert.True(repository.Delete(new object[] { logs[2].Id, logs[3].Id }));
            // Ids that were already deleted give false.
            Assert.False(repository.Delete(new object[] { logs[2].Id }));
            Assert.True(repository.Delete(x => x.Content.StartsWith(tag)));
            Assert.False(repository.Exist(x => x.Content.StartsWith(tag)));
        }

        [Fact]
        public void ConnectionComesFromDefaultConnAndTransactionsRollBack()
        {
            // The default connection settings are the entry named Authority.
            Assert.Equal("Authority", DataBase.DefaultConnectionSettings.Name);
            var repository = new UserRepository();
            var name = NewName();
            repository.BeginTran();
            repository.Insert(new User { Username = name });
            // Inside the open transaction the repository sees its own insert; after the rollback,
            // a new repository does not see it.
            Assert.True(repository.Exist(x => x.Username == name));
            repository.RollbackTran();
            Assert.False(new UserRepository().Exist(x => x.Username == name));

            repository.BeginTran();
            repository.Insert(new User { Username = name });
            repository.CommitTran();
            // After the commit the row exists, and this delete both checks that and removes it.
            Assert.True(new UserRepository().Delete(x => x.Username == name));
        }

        [Fact]
        public void FailedSqlIsLoggedAndConnectionStringCanBeChanged()
        {
            // Standard error is swapped for a StringWriter and restored in finally, so the test
            // can read the failed SQL written to it.
            var error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                Assert.ThrowsAny<Exception>(() => new DataBase().Db.Ado.ExecuteCommand("SELECT * FROM NoSuchTable"));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("SELECT * FROM NoSuchTable", log.ToString());

            var connectionString = DataBase.DefaultConnectionSettings.ConnectionString;
            // A wrong password forces the connection to fail. It is restored in finally, and the
            // last line proves that later queries connect again.
            DataBase.SetConnectionString(connectionString.Replace("Password=authority", "Password=wrong"));
            try
            {
                Assert.ThrowsAny<Exception>(() => new UserRepository().GetList());
            }
            finally
            {
                DataBase.SetConnectionString(connectionString);
            }
            Assert.NotEmpty(new UserRepository().GetList());
        }
    }
}
