/*
 * Opens a SqlSugar client from the configured connection, applies entity-to-column mapping rules
 * and error logging, and exposes transaction calls on that client. The static constructor reads
 * the connection settings once through GetConnectionSetting and shares them. Each instance then
 * builds its own client from whatever those shared settings hold at construction time, so
 * SetConnectionString affects only instances created after it runs. RepositoryBase derives from
 * this class, which gives each repository its own client, and Dispose releases that client.
 */
using System;
using System.Configuration;
using System.Reflection;
using SysaLix.Authority.Domain;
using SysaLix.Log;
using SqlSugar;

namespace SysaLix.Authority.DBContext
{
    /// <summary>
    /// 数据库访问对象
    /// </summary>
    public class DataBase : IDataBase, IDisposable
    {
        /// <summary>
        /// 默认链接配置
        /// </summary>
        public static readonly ConnectionStringSettings DefaultConnectionSettings;

        /// <summary>
        /// The static constructor runs once per process, so the settings are read from config once
        /// and shared by every instance. SetConnectionString changes this same shared copy.
        /// </summary>
        static DataBase()
        {
            // Entries read from config are read-only, so a copy is kept for SetConnectionString. A
            // DefaultConn without its entry stays null, and the constructor logs the failure.
            var settings = GetConnectionSetting();
            DefaultConnectionSettings = settings == null ? null : new ConnectionStringSettings(settings.Name, settings.ConnectionString, settings.ProviderName);
        }

        /// <summary>
        /// 数据库访问
        /// </summary>
        public SqlSugarClient Db { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DataBase()
        {

            try
            {
                // A failure here, including null shared settings, is logged and rethrown by the
                // catch block below.
                Db = new SqlSugarClient(new ConnectionConfig
                {
                    ConnectionString = DefaultConnectionSettings.ConnectionString,
                    DbType = GetConnectionType(DefaultConnectionSettings.ProviderName),
                    InitKeyType = InitKeyType.Attribute,
                    IsAutoCloseConnection = true,
                    ConfigureExternalServices = new ConfigureExternalServices()
                    {
                        EntityService = (property, column) =>
                        {
                            // A property named id in any letter case becomes the primary key, and
                            // an int id is also made an identity column; an id of another type
                            // stays a key without identity.
                            if (property.Name.ToLower() == "id")
                            {
                                column.IsPrimarykey = true;
                                if (column.PropertyInfo.PropertyType == typeof(int))
                                {
                                    column.IsIdentity = true;
                                }
                            }
                            else
                            {
                                // Every column other than the id is mapped as nullable.
                                column.IsNullable = true;
                            }

                            // The match uses only the declaring class's simple name, so a class
                            // named Role or OperationLog in any namespace gets these lengths.
                            // Other string columns keep the default length set when tables are
                            // created.
                            string declaringName = property.DeclaringType.Name;
                            if (declaringName == "Role" && property.Name == "PermissionCodes")
                            {
                                column.Length = 1000;
                            }
                            else if (declaringName == "OperationLog" && property.Name == "Content")
                            {
                                column.Length = 2000;
                            }
                        }
                    }
                });
                // Logs the SQL text and parameters of each failing statement on this client.
                this.Db.Aop.OnError = ex =>
                {
                    LoggerHelper.Error($"{ex.Sql} {ex.Parametres}", ex);
                };
            }
            catch (Exception ex)
            {
                LoggerHelper.Error("初始化数据库链接失败", ex);
                // The exception is rethrown after logging, so construction fails instead of
                // returning an instance without a client.
                throw ex;
            }
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTran()
        {
            // The transaction covers only statements sent through this instance's Db.
            this.Db.Ado.BeginTran();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTran()
        {
            this.Db.Ado.CommitTran();
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void RollbackTran()
        {
            this.Db.Ado.RollbackTran();
        }

        /// <summary>
        /// 获取数据库类型
        /// </summary>
        private DbType GetConnectionType(string providerName)
        {
            // A null or empty provider name, as in the Error placeholder from
            // GetConnectionSetting, selects SqlServer.
            if (string.IsNullOrEmpty(providerName))
            {
                return DbType.SqlServer;
            }

            // Checks run in order, and the first case-insensitive substring match wins:
            // "MySql.Data.MySqlClient" gives MySql, "System.Data.SQLite" gives Sqlite, and
            // "Npgsql" gives PostgreSQL. "System.Data.SqlClient" matches none of them and falls
            // through to SqlServer.
            if (providerName.IndexOf("MySql", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return DbType.MySql;
            }

            if (providerName.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return DbType.Oracle;
            }

            if (providerName.IndexOf("SQLite", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return DbType.Sqlite;
            }

            if (providerName.IndexOf("pgsql", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return DbType.PostgreSQL;
            }

            // 默认返回SqlServer类型，这是最常用的数据库类型之一
            return DbType.SqlServer;
        }

        /// <summary>
        /// 返回连接配置
        /// </summary>
        public static ConnectionStringSettings GetConnectionSetting()
        {
            string defaultConn = ConfigurationManager.AppSettings["DefaultConn"];
            if (!string.IsNullOrEmpty(defaultConn))
            {
                return ConfigurationManager.ConnectionStrings[defaultConn];
            }

            if (ConfigurationManager.ConnectionStrings.Count == 0)
            {
                // The placeholder holds a message in place of a connection string and has no
                // provider name, so the client is built from that text with the SqlServer type.
                return new ConnectionStringSettings("Error", "App.Config(Web.config)未配置数据库链接");
            }

            // Without DefaultConn, the last entry in the collection is used; with three entries,
            // index 2 is taken.
            int index = ConfigurationManager.ConnectionStrings.Count - 1;
            index = index < 0 ? 0 : index;

            return ConfigurationManager.ConnectionStrings[index];
        }

        public void Dispose()
        {
            this.Db?.Dispose();
        }

        public static void SetConnectionString(string connectionString)
        {
            // This changes the shared copy made in the static constructor and needs it to be
            // non-null. Instances already constructed keep the client they built.
            DefaultConnectionSettings.ConnectionString = connectionString;
        }
    }
}
