/*
 * Creates database tables and views, seeds default roles and an administrator, and reloads roles
 * into RoleManager. Init forces all three steps in a fixed order, while each step can also run
 * alone when its appSettings flag parses as true. Every read of Db constructs a new DataBase and
 * therefore a new client, so separate reads share no connection or transaction; seeding keeps one
 * client in a local variable for that reason.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SysaLix.Authority.Domain;
using SysaLix.Authority.Entity;
using SysaLix.Log;

namespace SysaLix.Authority.DBContext
{
    public class DbContext
    {
        /// <summary>
        /// 数据库访问
        /// </summary>
        public static SqlSugar.SqlSugarClient Db => new DataBase().Db;
        
        /// <summary>
        /// 初始化数据库及默认数据；请确保手动删除数据库，再重新运行；否则可能会继续使用旧数据库
        /// </summary>
        public static void Init()
        {
            // Tables are created first so that the view scripts and the seed inserts find them.
            CodeFirstForGenerateTables(true);
            CodeFirstForGenerateViews(true);
            CodeFirstForMergeDefaultData(true);

            // After seeding, the in-memory role list is replaced with the database rows, which
            // carry their stored ids.
            ReloadRoles();
        }

        /// <summary>
        /// 重新加载角色
        /// </summary>
        public static void ReloadRoles()
        {
            RoleManager.Instance.Roles.Clear();
            RoleManager.Instance.Roles.AddRange(Db.Queryable<Role>().ToList());
        }

        /// <summary>
        /// A menu node that can hold child menus and rights of the same shape; SubMenus starts out
        /// null.
        /// </summary>
        public class MenuRight
        {
            public string Code { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// 排序号
            /// </summary>
            public int Sequence { get; set; }

            /// <summary>
            /// 子菜单
            /// </summary>
            public MenuRight[] SubMenus { get; set; } = null;

            /// <summary>
            /// 权限
            /// </summary>
            public MenuRight[] Rights { get; set; }
        }

        #region 初始化表结构

        /// <summary>
        /// 生成表结构
        /// </summary>
        public static void CodeFirstForGenerateTables(bool force = false)
        {
            // This runs when the flag parses as true or force is set; for example, "True" runs it
            // while "1" or a missing key does not.
            if (!ParseBool(ConfigurationManager.AppSettings["InitTableStructure"]) && !force)
            {
                return;
            }
            
            // Only assemblies already loaded into the AppDomain are scanned, so entity types in
            // assemblies not yet loaded get no table.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            
            foreach (var assembly in assemblies)
            {
                // An assembly whose types fail to load, or whose tables fail to create, is logged
                // and skipped, and the rest still run.
                try
                {
                    // Selects classes that implement IEntityBase<> directly or through a generic
                    // base, excluding classes whose names start with EntityBase.
                    Type[] typeList = assembly.GetTypes().Where(x => x.IsClass && !x.Name.StartsWith("EntityBase") &&
                    x.IsImplementedGeneric(typeof(IEntityBase<>))).ToArray();
                    // String columns default to length 20 unless DataBase's EntityService sets a
                    // length for them.
                    Db.CodeFirst.SetStringDefaultLength(20).InitTables(typeList);
                }
                catch (Exception ex)
                {
                    LoggerHelper.Error("Code First Init Tables:" + assembly.FullName + ",Error:" + ex.Message);
                }
            }
        }
        
        /// <summary>
        /// 合并默认数据
        /// </summary>
        public static void CodeFirstForMergeDefaultData(bool force = false)
        {
            if (!ParseBool(ConfigurationManager.AppSettings["InitTableData"]) && !force)
            {
                return;
            }
            // A single client is held here so that the transaction covers every query and insert
            // below.
            var db = Db;
            try
            {
                db.Ado.BeginTran();
                // Roles are seeded only into an empty table, and each stored id is copied back
                // into the RoleManager object that was inserted.
                if (db.Queryable<Role>().Count() == 0)
                {
                    foreach (var item in RoleManager.Instance.Roles)
                    {
                        item.CreateUser = 0;
                        item.ModifyUser = 0;

                        var result = db.Insertable(item).ExecuteReturnEntity();
                        item.Id = result.Id;
                    }
                }

                // The administrator is added only when no users exist. A role with the ROLE_ADMIN
                // code must exist, or First throws and the catch block rolls back the seeded roles.
                if (db.Queryable<User>().Count() == 0)
                {
                    User user = new User
                    {
                        Username = User.DefaultAdminUsername,
                        Name = "系统管理员",
                        Password = User.DefaultPassword,
                        CreateUser = 0,
                        ModifyUser = 0,
                        RoleId = db.Queryable<Role>().First(x => x.Code == RoleManager.Instance.ROLE_ADMIN).Id
                    };

                    var result = db.Insertable(user).ExecuteReturnEntity();
                    user.Id = result.Id;
                }
                db.CommitTran();
            }
            catch (Exception ex)
            {
                // After rolling back, the exception is rethrown, so in Init the role reload after
                // this step does not run.
                db.RollbackTran();
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// CodeFirst合并视图SQL
        /// </summary>
        public static void CodeFirstForGenerateViews(bool force = false)
        {
            if (!ParseBool(ConfigurationManager.AppSettings["InitTableStructure"]) && !force)
            {
                return;
            }
            // Start tick for the elapsed milliseconds written to the debug log at the end.
            int tick = Environment.TickCount;
            //扫描SQL目录中的视图结构进行生成
            string[] sqlFiles = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlMerge"), "*.sql", SearchOption.TopDirectoryOnly);
            // One builder is reused for every file and cleared before each file is processed.
            StringBuilder sb = new StringBuilder();
            foreach (var item in sqlFiles)
            {
                // Each file is split into batches on lines equal to GO in any letter case, and
                // each batch runs alone, as does any text after the last GO.
                string[] lines = File.ReadAllLines(item);
                if (lines.Length == 0)
                {
                    continue;
                }
                sb.Clear();
                try
                {
                    foreach (var line in lines)
                    {
                        // Only a line that is exactly GO counts as a separator, so a GO with
                        // surrounding spaces stays in the batch. A GO reached while nothing is
                        // buffered is also appended as text.
                        if (line.ToUpper() == "GO" && sb.Length > 0)
                        {
                            // Each batch runs on a fresh client from Db, so batches do not share a
                            // transaction.
                            Db.Ado.ExecuteCommand(sb.ToString());
                            sb.Clear();
                            continue;
                        }
                        sb.AppendLine(line);
                    }
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        Db.Ado.ExecuteCommand(sb.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Error("Code First Init Views:" + item + ",Error:" + ex.Message);
                    // Unlike table creation, a failing script stops processing, and the remaining
                    // files are not run.
                    throw ex;
                }
            }
            LoggerHelper.Debug($"Code First Init Views:{string.Join("; ", sqlFiles)}, {(Environment.TickCount - tick)}ms");
        }

        /// <summary>
        /// Each read returns a new repository, which opens its own client.
        /// </summary>
        public static IRepository<OperationLog> OperationLog => new RepositoryBase<OperationLog>();

        #region -- 静态公用方法 --

        /// <summary>
        /// 转换布尔值
        /// </summary>
        public static bool ParseBool(object input, bool defaultValue = false)
        {
            if (input == null)
            {
                return defaultValue;
            }

            // TryParse accepts "true" or "false" in any case; any other text, such as "yes", falls
            // back to defaultValue.
            if (!bool.TryParse(input.ToString(), out bool result))
            {
                result = defaultValue;
            }

            return result;
        }
        #endregion
    }
}
