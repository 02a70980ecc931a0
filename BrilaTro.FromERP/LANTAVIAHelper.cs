/*
 * Static helpers for ERP sync jobs. They read connection strings and app settings from the .config
 * file beside this library, build and run SQL Server batches, read MySQL data, and offer small
 * utilities for pinyin initials, API signing and text logging. The connection-string getters go
 * through GetConfigString and GetConfig, and every call reopens the config file. Incremental sync
 * keeps a watermark in the ICSERPTime table: Time wraps caller SQL in a batch that reads and
 * advances it, while GetTime and UpdateTime read and write it by parameterized key. Most executors
 * open and close their own connection per call; ExecuteNonQuery and SQlReturnData run on a command
 * the caller has prepared, and ExecuteDate1 can hand its open connection back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using log4net;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using MySql.Data.MySqlClient;

namespace BrilaTro.FromERP
{
    //辅助函数
    public class LANTAVIAHelper
    {
        /// <summary>
        /// One logger shared by every static method here, named after this class.
        /// </summary>
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads the entry named SysConnectionString; a missing entry or config file surfaces as
        /// the exception from GetConfigString.
        /// </summary>
        public static string GetConnectString()
        {
            try
            {
                // When reached through GetConfigString, the calling assembly seen by GetConfig is
                // this helper's own, so the value comes from this library's .config file.
                string conStr = GetConfigString("SysConnectionString");
                return conStr;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as GetConnectString, for the entry named SysPlmConnectionString.
        /// </summary>
        public static string GetPLMConnectString()
        {
            try
            {
                string conStr = GetConfigString("SysPlmConnectionString");
                return conStr;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as GetConnectString, for the entry named SysErpConnectionString.
        /// </summary>
        public static string GetERPConnectString()
        {
            try
            {
                string conStr = GetConfigString("SysErpConnectionString");
                return conStr;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 取配置文件的ConnectionString
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetConfigString(string name)
        {
            // The catch only rethrows, so callers see the original exception unchanged.
            try
            {
                // Opens the config file again on every call, so edits to the file are picked up
                // without a restart.
                Configuration config = GetConfig();
                // The collection indexer returns null for an unknown name, so a missing entry ends
                // here as a NullReferenceException rather than an empty string.
                string Str = config.ConnectionStrings.ConnectionStrings[name].ConnectionString;

                return Str;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 取配置文件的Appsettings
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetConfigString()
        {
            try
            {
                // Keys are copied as they are, so lookups on the returned dictionary are
                // case-sensitive even though the config collection is not.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                Configuration config = GetConfig();

                // Only appSettings entries are copied; connection strings are read through
                // GetConfigString(name).
                KeyValueConfigurationCollection Appsettings = config.AppSettings.Settings;
                // AllKeys holds each key once, so Add below never meets a duplicate.
                foreach (var item in Appsettings.AllKeys)
                {
                    // The value is copied as text at read time; the dictionary does not follow
                    // later changes to the file.
                    string str = Appsettings[item].Value.ToString();
                    dic.Add(item.ToString(), str);
                }

                return dic;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Each call builds a new Configuration object, and nothing is cached between calls.
        /// </summary>
        public static Configuration GetConfig()
        {
            // Reads the config file beside the assembly that called this method, not beside the
            // host executable.
            Assembly userlayer = Assembly.GetCallingAssembly();
            // Location is the full path of the assembly file, so a library named X.dll is read
            // from X.dll.config in the same folder.
            string assemPath = string.Format("{0}.config", userlayer.Location);
            // A missing file fails at once with its path rather than later as a null section.
            if (!File.Exists(assemPath))
            {
                // The message carries the full path that was looked for, which shows where the
                // file must be placed.
                throw new FileNotFoundException(assemPath + "路径下的文件未找到！");
            }
            try
            {
                // Mapping the file explicitly lets a library use its own config instead of the
                // host process's config.
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = assemPath;
                // ConfigurationUserLevel.None reads only that file, with no per-user override
                // layer.
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);

                return config;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes two Warn lines tagged with name: the process's private bytes from the Windows
        /// performance counter, then the managed heap size.
        /// </summary>
        public static void Log(string name)
        {
            // The counter instance is picked by process name, so the value is read under this
            // process's name.
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // The counter is disposed straight after one reading, so each call creates and
            // releases its own counter.
            using (PerformanceCounter pc = new PerformanceCounter("Process", "Private Bytes", processName))
            {
                log.Warn(name + "-当前程序内存占用：" + pc.NextValue());
            }
            // Passing true forces a full garbage collection before measuring, so the call can
            // pause the process and reports only live managed memory.
            long totalBytes = System.GC.GetTotalMemory(true);
            log.Warn(name + "-内存占用：" + totalBytes);
        }

        /// <summary>
        /// Doubling single quotes keeps a value inside a SQL string literal; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // For example, O'Neil becomes O''Neil, which SQL Server reads back as O'Neil inside
            // quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 时间控制
        /// </summary>
        /// <param name="Namespace"></param>
        /// <param name="Class"></param>
        /// <param name="WorkPointCode"></param>
        /// <param name="sql"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static string Time(string Namespace, string Class, string WorkPointCode, string sql, string TableName)
        {
            // Builds the batch text only; running it is left to whichever executor receives the
            // returned string.
            try
            {
                // Because @LastTime is declared in the same batch, the caller's sql can filter on
                // it. The sql must fill the table named TableName, which needs an MTIME column. If
                // that table is empty, ISNULL keeps the old watermark, so a run that finds nothing
                // does not move it. Date and Time use convert styles 23 (yyyy-mm-dd) and 24
                // (hh:mi:ss), so a watermark at 14:30:05 stores '14:30:05' in Time. The INSERT has
                // no column list, so it relies on the table's column order.
                string str = @"DECLARE @LastTime datetime='2000-01-01'
                                            --同步时间表不存在插入记录
                                            IF NOT EXISTS(SELECT ID FROM ICSERPTime WHERE Namespace='{0}' AND Class='{1}' AND WorkPoint='{2}')
	                                            BEGIN
		                                            INSERT INTO ICSERPTime VALUES('{0}','{1}',CONVERT(VARCHAR(10),@LastTime,23),CONVERT(VARCHAR(10),@LastTime,24),GETDATE(),'{2}',@LastTime)
	                                            END
                                            --取出最后同步日期
                                            SELECT @LastTime=DateTime FROM ICSERPTime WHERE Namespace='{0}' AND Class='{1}' AND WorkPoint='{2}' 
                                            --根据时间过滤所需数据放入临时表，必须要有MTIME字段
                                            {3}
                                            --从临时表取出最后修改日期
                                            SELECT @LastTime=ISNULL(MAX(MTIME),@LastTime) FROM {4} 
                                            --更新时间表同步日期
                                            UPDATE ICSERPTime SET Date=CONVERT(VARCHAR(10),@LastTime,23),Time=CONVERT(VARCHAR(10),@LastTime,24),DateTime=@LastTime,MTIME=GETDATE()  WHERE Namespace='{0}' AND Class='{1}' AND WorkPoint='{2}'
                                            ";
                // Sql and the temp table name are inserted unescaped; any braces in sql that were
                // meant for a later string.Format stay as literal text and are not filled here.
                return string.Format(str, EscapeSql(Namespace), EscapeSql(Class), EscapeSql(WorkPointCode), sql, TableName);
            }
            catch (Exception ex)
            {
                // Only string formatting can fail here; any error is logged and then rethrown.
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 时间控制（按GetOldERPDB返回的WorkPointCode），与Time相同
        /// </summary>
        /// <param name="Namespace"></param>
        /// <param name="Class"></param>
        /// <param name="WorkPointCode"></param>
        /// <param name="sql"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static string Time4Old(string Namespace, string Class, string WorkPointCode, string sql, string TableName)
        {
            // Passes every argument to Time unchanged, so the two produce identical text.
            return Time(Namespace, Class, WorkPointCode, sql, TableName);
        }

        /// <summary>
        /// 取出最后同步时间（ICSERPTime的ModifyDate，按Namespace、ClassName、TenantId），记录不存在时插入2000-01-01
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="Namespace"></param>
        /// <param name="ClassName"></param>
        /// <param name="TenantId"></param>
        /// <returns></returns>
        public static DateTime GetTime(string conStr, string Namespace, string ClassName, string TenantId)
        {
            // Reads one watermark and creates it first if it is absent, so the row exists before
            // UpdateTime tries to move it forward.
            try
            {
                // Every value is passed as a parameter, so keys containing quotes need no escaping
                // here.
                string sql = @"--同步时间表不存在插入记录
                                            IF NOT EXISTS(SELECT ModifyDate FROM ICSERPTime WHERE Namespace=@Namespace AND ClassName=@ClassName AND TenantId=@TenantId)
	                                            BEGIN
		                                            INSERT INTO ICSERPTime (Namespace,ClassName,TenantId,ModifyDate,CreationTime,CreatorUserId,CreatorUserName) VALUES(@Namespace,@ClassName,@TenantId,'2000-01-01',GETDATE(),'job','job')
	                                            END
                                            --取出最后同步日期
                                            SELECT ModifyDate FROM ICSERPTime WHERE Namespace=@Namespace AND ClassName=@ClassName AND TenantId=@TenantId";
                // ExecuteScalar returns the first cell of the first result set; the IF and INSERT
                // produce none, so the cell comes from the final SELECT.
                object res = ExecuteScalar(conStr, sql,
                    new SqlParameter("@Namespace", Namespace),
                    new SqlParameter("@ClassName", ClassName),
                    new SqlParameter("@TenantId", TenantId));
                // A NULL ModifyDate arrives as DBNull, which Convert.ToDateTime does not accept,
                // so the call fails and is logged below.
                return Convert.ToDateTime(res);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 更新时间表同步日期（ICSERPTime的ModifyDate，与GetTime相同的键）
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="Namespace"></param>
        /// <param name="ClassName"></param>
        /// <param name="TenantId"></param>
        /// <param name="LastTime">最后同步时间</param>
        public static void UpdateTime(string conStr, string Namespace, string ClassName, string TenantId, DateTime LastTime)
        {
            try
            {
                // The statement matches rows by the same three keys as GetTime; if no row matches,
                // it changes nothing and raises no error.
                string sql = @"UPDATE ICSERPTime SET ModifyDate=@LastTime,LastModificationTime=GETDATE(),LastModifierUserName='job',LastModifierUserId='job' WHERE Namespace=@Namespace AND ClassName=@ClassName AND TenantId=@TenantId";
                // The affected-row count is discarded, so a missing row goes unnoticed here. The
                // typed DateTime parameter stores the value at SQL datetime precision, which is
                // rounded to 1/300 of a second.
                ExecuteDateNonQuery(conStr, sql,
                    new SqlParameter("@LastTime", SqlDbType.DateTime) { Value = LastTime },
                    new SqlParameter("@Namespace", Namespace),
                    new SqlParameter("@ClassName", ClassName),
                    new SqlParameter("@TenantId", TenantId));
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 获取数据库服务器时间
        /// </summary>
        /// <param name="conStr"></param>
        /// <returns></returns>
        public static DateTime GetServiceTime(string conStr)
        {
            try
            {
                // Uses the database server's clock, so values compared against MTIME columns
                // written with GETDATE() share one time source.
                return Convert.ToDateTime(ExecuteScalar(conStr, "SELECT GETDATE()"));
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 插入sql
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="values">字段-值</param>
        /// <returns></returns>
        public static string InsertSQL(string TableName, Dictionary<string, string> values)
        {
            try
            {
                // Values are SQL expressions copied verbatim into the SELECT list, not quoted
                // literals.
                string fields = string.Empty, fieldValues = string.Empty;
                // The order of the dictionary sets the pairing of column names and value
                // expressions.
                foreach (var item in values)
                {
                    // For example, {Code: a.Code, Qty: a.Qty} gives fields "Code,Qty," and values
                    // "a.Code,a.Qty," before the trailing commas are trimmed.
                    fields += item.Key + ",";
                    fieldValues += item.Value + ",";
                }
                // Any entry leaves at least a comma in fieldValues, so this test is false only for
                // an empty dictionary.
                if (!string.IsNullOrWhiteSpace(fieldValues))
                {
                    // The result ends with "FROM ", so the caller must append a source such as a
                    // table, alias or join clause before running it.
                    return string.Format("INSERT INTO  {0} ({1}) SELECT {2} FROM ", TableName, fields.TrimEnd(','), fieldValues.TrimEnd(','));
                }
                else return fieldValues;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 更新sql
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="values">字段-值</param>
        /// <returns></returns>
        public static string UpdateSQL(string TableName, Dictionary<string, string> values)
        {
            try
            {
                // Each entry becomes Key=Value, with the value taken as a raw SQL expression.
                string fields = string.Empty;
                foreach (var item in values)
                {
                    // For example, {Qty: a.Qty, MTIME: GETDATE()} gives
                    // "Qty=a.Qty,MTIME=GETDATE()," before the trim.
                    fields += item.Key + "=" + item.Value + ",";

                }
                // This is false only when the dictionary is empty, and then an empty string is
                // returned.
                if (!string.IsNullOrWhiteSpace(fields))
                {
                    // This is the SQL Server UPDATE ... FROM form, so the caller appends the
                    // source and join that the SET expressions refer to.
                    return string.Format("UPDATE {0} SET {1} FROM ", TableName, fields.TrimEnd(','));
                }
                else return "";
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 执行Sql数据带事务
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="sql"></param>
        public static void ExecuteDate(string conStr, string sql)
        {
            try
            {
                // Each call uses its own connection, so nothing such as temporary tables carries
                // over to the next call.
                using (SqlConnection dbConnection = new SqlConnection(conStr))
                {
                    // The connection must be open before BeginTransaction, which is why Open comes
                    // first.
                    dbConnection.Open();
                    try
                    {

                        Dictionary<string, string> dic = new Dictionary<string, string>();

                        // The whole sql text runs as one batch inside this transaction, so a
                        // failure anywhere rolls back all of its statements.
                        using (SqlTransaction sqlTran = dbConnection.BeginTransaction())
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = dbConnection;
                                cmd.Transaction = sqlTran;
                                // CommandTimeout is in seconds, so a batch running longer than 100
                                // seconds is cancelled and rolled back.
                                cmd.CommandTimeout = 100;
                                cmd.CommandText = sql;
                                try
                                {
                                    int _line;
                                    // The affected-row count is read but not used; success means
                                    // only that no exception was raised.
                                    _line = cmd.ExecuteNonQuery();
                                    // Commit comes only after the batch has finished, so a partly
                                    // executed batch is never kept.
                                    sqlTran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // Rollback comes before logging, so the transaction is
                                    // released even if logging is slow.
                                    sqlTran.Rollback();
                                    // Only this log line includes the SQL text; the outer catch
                                    // blocks log the same exception again without it.
                                    log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + sql);
                                    throw;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The same exception reaches this catch and the outer one as well, so one
                        // failure produces up to three error entries.
                        log.Error(ex.ToString());
                        throw ex;
                    }
                    finally
                    {
                        // Closing here returns the connection before the using block ends.
                        if (dbConnection.State == ConnectionState.Open)
                            dbConnection.Close();
                        dbConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// 执行Sql数据带事务，成功返回true；conns不为null时连接保持打开并加入conns（全局临时表在连接关闭前可用），由调用方关闭
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="sql"></param>
        /// <param name="conns">保持打开的连接，可为null</param>
        /// <returns></returns>
        public static bool ExecuteDate1(string conStr, string sql, List<SqlConnection> conns)
        {
            // The connection is not in a using block, because on success it may outlive this
            // method.
            SqlConnection dbConnection = new SqlConnection(conStr);
            // keep becomes true only once the connection has been handed to conns; finally uses it
            // to decide whether to dispose.
            bool keep = false;
            try
            {
                // An Open failure is caught below like an SQL failure, so the caller sees only
                // false.
                dbConnection.Open();
                // ExecuteTran commits or rolls back before any ownership decision, so a kept
                // connection never carries an open transaction.
                ExecuteTran(dbConnection, sql);
                // When conns is null, the connection is disposed in finally even on success.
                if (conns != null)
                {
                    // Callers run this from several tasks at once with one shared list.
                    lock (conns)
                    {
                        conns.Add(dbConnection);
                    }
                    // From here on, the connection belongs to the caller, who must close it;
                    // session objects such as temporary tables last until then.
                    keep = true;
                }
                // Returning inside try still runs finally, so disposal is decided there on every
                // path.
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged with the SQL and reported only through the return value;
                // nothing is thrown.
                log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + sql);
                return false;
            }
            finally
            {
                // On failure keep is always false, so a connection that failed is never added to
                // conns.
                if (!keep)
                    dbConnection.Dispose();
            }
        }

        /// <summary>
        /// 执行Sql数据带事务，出错回滚并抛出异常
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="sql"></param>
        public static void ExecuteDateNew(string conStr, string sql)
        {
            try
            {
                // The using block closes the connection as soon as the batch has committed or
                // rolled back.
                using (SqlConnection dbConnection = new SqlConnection(conStr))
                {
                    dbConnection.Open();
                    // ExecuteTran rethrows after rollback, so the error reaches the catch below
                    // and then the caller.
                    ExecuteTran(dbConnection, sql);
                }
            }
            catch (Exception ex)
            {
                // One log entry per failure, including the SQL text, before the original exception
                // is rethrown.
                log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + sql);
                throw;
            }
        }

        /// <summary>
        /// Needs an open connection with no active transaction; runs sql as one batch, commits on
        /// success, and on any failure rolls back and rethrows.
        /// </summary>
        private static void ExecuteTran(SqlConnection dbConnection, string sql)
        {
            // Disposing the transaction without Commit also rolls it back, so the explicit
            // Rollback below only makes it happen before the exception leaves.
            using (SqlTransaction sqlTran = dbConnection.BeginTransaction())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = dbConnection;
                    cmd.Transaction = sqlTran;
                    cmd.CommandTimeout = 100;
                    // The same 100-second limit as ExecuteDate applies.
                    cmd.CommandText = sql;
                    try
                    {
                        cmd.ExecuteNonQuery();
                        sqlTran.Commit();
                    }
                    catch
                    {
                        // A bare throw keeps the original exception and its stack trace for the
                        // caller.
                        sqlTran.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 执行Sql（不带事务），返回受影响行数，出错抛出异常
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="sql"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public static int ExecuteDateNonQuery(string conStr, string sql, params SqlParameter[] cmdParms)
        {
            try
            {
                // No transaction is used, so in a multi-statement sql, statements that ran before
                // a failure stay applied.
                using (SqlConnection dbConnection = new SqlConnection(conStr))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // PrepareCommand opens the new connection and attaches any parameters.
                        PrepareCommand(cmd, dbConnection, null, CommandType.Text, sql, cmdParms);
                        // For a batch the count covers all statements; it is -1 when none of them
                        // report affected rows.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + sql);
                throw;
            }
        }

        /// <summary>
        /// 中文转拼音
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetPYString(string str)
        {
            // Builds the result by concatenation, one piece per input character; a null str fails
            // at the foreach.
            string tempStr = "";
            foreach (char c in str)
            {
                // Codes 33 to 126 are the printable ASCII characters except space, so letters,
                // digits and punctuation are kept as they are.
                if ((int)c >= 33 && (int)c <= 126)
                {
                    tempStr += c.ToString();
                }
                else
                {
                    // Everything else, including space, goes through GetPYChar, so a space turns
                    // into "*".
                    tempStr += GetPYChar(c.ToString());
                }
            }
            return tempStr;
        }

        /// <summary>
        /// Maps one character to a single lowercase letter or "*" by where its two-byte code falls
        /// in a fixed range table.
        /// </summary>
        public static string GetPYChar(string c)
        {
            byte[] array = new byte[2];
            // Uses the system default code page, so the table below only fits a system with a
            // two-byte Chinese code page; a one-byte result gives "*".
            array = System.Text.Encoding.Default.GetBytes(c);
            // A one-byte encoding means the character is not in the two-byte table.
            if (array.Length < 2) return "*";
            // The two bytes form one big-endian code; characters outside the table ranges give
            // "*".
            int i = array[0] * 256 + array[1];
            // Upper bounds rise in order and the first one above i wins; for example 0xB0C5 fails
            // the "a" test because it is not below 0xB0C5, so it falls through to "b".
            if (i < 0xB0A1) return "*";
            if (i < 0xB0C5) return "a";
            if (i < 0xB2C1) return "b";
            if (i < 0xB4EE) return "c";
            if (i < 0xB6EA) return "d";
            if (i < 0xB7A2) return "e";
            if (i < 0xB8C1) return "f";
            if (i < 0xB9FE) return "g";
            if (i < 0xBBF7) return "h";
            if (i < 0xBFA6) return "j";
            if (i < 0xC0AC) return "k";
            if (i < 0xC2E8) return "l";
            if (i < 0xC4C3) return "m";
            if (i < 0xC5B6) return "n";
            if (i < 0xC5BE) return "o";
            if (i < 0xC6DA) return "p";
            if (i < 0xC8BB) return "q";
            if (i < 0xC8F6) return "r";
            if (i < 0xCBFA) return "s";
            if (i < 0xCDDA) return "t";
            if (i < 0xCEF4) return "w";
            if (i < 0xD1B9) return "x";
            if (i < 0xD4D1) return "y";
            if (i < 0xD7FA) return "z";
            // Codes at or above the last bound also give "*".
            return "*";
        }


        /// <summary>
        /// 查询Sql返回DataTabl
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static DataTable ExecuteTable(string connection, string cmdText, params SqlParameter[] cmdParms)
        {
            // Opens a new connection per call and returns the first table of the result.
            try
            {
                // The using block and the finally both release the connection, so it is closed on
                // every path.
                using (SqlConnection dbConnection = new SqlConnection(connection))
                {
                    dbConnection.Open();
                    try
                    {

                        Dictionary<string, string> dic = new Dictionary<string, string>();

                        // The command runs without its own timeout, so the default command timeout
                        // applies; only the first result set is returned.
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // cmdText may hold several statements, but only the first result set
                            // is returned.
                            cmd.CommandText = cmdText;
                            // The parameters are added to this command, so the same SqlParameter
                            // objects cannot be passed to another call, because one parameter can
                            // belong to only one command.
                            if (cmdParms != null)
                                cmd.Parameters.AddRange(cmdParms);
                            DataSet ds = new DataSet();
                            // The adapter is given the connection after construction; because that
                            // connection is already open, Fill leaves it open.
                            SqlDataAdapter adap = new SqlDataAdapter(cmd);
                            adap.SelectCommand.Connection = dbConnection;
                            // Fill adds one DataTable per result set, in order.
                            adap.Fill(ds);
                            // A statement that returns no result set leaves no tables, so this
                            // index throws, and the error is logged and rethrown.
                            return ds.Tables[0];
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.ToString());
                        throw ex;
                    }
                    finally
                    {
                        if (dbConnection.State == ConnectionState.Open)
                            dbConnection.Close();
                        dbConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// 查询单个数值
        /// </summary>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(CommandType cmdType, string cmdText)
        {
            // Opens its own connection from SysConnectionString and closes it when the using block
            // ends; no parameters are passed.
            try
            {
                // The command is created before the connection and used through the base DbCommand
                // type, so PrepareCommand can attach it.
                System.Data.Common.DbCommand cmd = new SqlCommand();
                string conn = GetConnectString();
                using (System.Data.Common.DbConnection conn1 = new SqlConnection(conn))
                {
                    PrepareCommand(cmd, conn1, null, cmdType, cmdText, (SqlParameter[])null);
                    // The result is null when no row is returned and DBNull when the first cell is
                    // NULL.
                    object res0 = cmd.ExecuteScalar();
                    // Clearing releases the parameter objects from this command.
                    cmd.Parameters.Clear();
                    return res0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查询单个数值
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string connectionString, string cmdText, params SqlParameter[] cmdParms)
        {
            try
            {
                // Both the connection and the command are released when the using blocks end.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Every query here is sent as CommandType.Text with the given parameters.
                        PrepareCommand(cmd, conn, null, CommandType.Text, cmdText, cmdParms);
                        // As in the other overload, no rows gives null and a NULL cell gives
                        // DBNull, and callers have to tell these apart.
                        object res0 = cmd.ExecuteScalar();
                        // Clearing lets the same SqlParameter objects be attached to a later
                        // command, since one parameter can belong to only one collection.
                        cmd.Parameters.Clear();
                        return res0;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + cmdText);
                throw;
            }
        }

        /// <summary>
        /// Attaches connection, text, type, optional transaction and parameters to cmd; every
        /// caller in this class passes a null transaction.
        /// </summary>
        private static void PrepareCommand(System.Data.Common.DbCommand cmd, System.Data.Common.DbConnection conn,
            System.Data.Common.DbTransaction isOpenTrans, CommandType cmdType, string cmdText,
            System.Data.Common.DbParameter[] cmdParms)
        {
            // Only opens a connection that is not open yet, so callers may pass one that is
            // already open.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            // A null transaction leaves cmd.Transaction untouched, so a command reused with a
            // transaction keeps it.
            if (isOpenTrans != null)
                cmd.Transaction = isOpenTrans;
            // The type is set after the text, and both must match, for example a procedure name
            // with CommandType.StoredProcedure.
            cmd.CommandType = cmdType;

            // A null parameter array adds nothing, which is the case for the CommandType overload
            // of ExecuteScalar.
            if (cmdParms != null)
            {
                cmd.Parameters.AddRange(cmdParms);
            }
        }

        public static DataTable GetERPDB(string conStr)
        {
            try
            {
                // Returns every column and row of the work-point table, with no filter.
                string sql = @"SELECT *  FROM [dbo].[Sys_WorkPoint]";
                return ExecuteTable(conStr, sql);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 取站点（按WorkPointCode的作业用），与GetERPDB相同
        /// </summary>
        /// <param name="conStr"></param>
        /// <returns></returns>
        public static DataTable GetOldERPDB(string conStr)
        {
            return GetERPDB(conStr);
        }

        /// <summary>
        /// 取自定义字段配置：作业（表）名与站点对应的ERPColumn、WMSColumn、updateflag（已有记录是否更新该字段）
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="JobName">作业（表）名</param>
        /// <param name="TenantId">站点</param>
        /// <returns></returns>
        public static DataTable GetConfigStr(string conStr, string JobName, string TenantId)
        {
            try
            {
                // Returns an empty table when no columns are configured for this job and tenant,
                // so callers must handle zero rows.
                string sql = @"SELECT ERPColumn,WMSColumn,updateflag FROM ICSConfigColumn WHERE JobName=@JobName AND TenantId=@TenantId";
                return ExecuteTable(conStr, sql,
                    new SqlParameter("@JobName", JobName),
                    new SqlParameter("@TenantId", TenantId));
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Returns false when no rows are affected, and wraps any error in a new exception carrying
        /// only its message, after logging the SQL and parameter values.
        /// </summary>
        public static bool ExecuteNonQuery(string sql, SqlCommand cmd)
        {
            try
            {
                // The SQL is logged at Info before it runs, so each call leaves a trace even when
                // it succeeds.
                log.Info("SQL；" + sql);
                cmd.CommandText = sql;
                // The caller's command must already have an open connection and any transaction
                // and parameters; only CommandText is replaced.
                int res = cmd.ExecuteNonQuery();
                // An UPDATE that matches nothing returns 0, and a batch under SET NOCOUNT ON
                // returns -1; both give false.
                if (res > 0)
                {
                    return true;
                }
                else
                {
                    // Both 0 and -1 reach this branch, so the log text covers the zero case as
                    // well.
                    log.Info("SQL执行受影响行数<0；" + sql);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Parameter values are gathered only on failure, so the error entry shows what was
                // sent.
                string canshu = string.Empty;
                // Values are written in collection order, each followed by "||"; for example 5 and
                // A give "5||A||".
                foreach (var item in cmd.Parameters)
                {
                    canshu += ((SqlParameter)item).SqlValue + "||";
                }
                log.Error("异常：" + ex.Message + "；\r\n SQL：" + sql + "参数：" + canshu);
                // The new exception carries only the message text, so callers cannot catch on the
                // original exception type.
                throw new Exception(ex.Message);
            }

        }
        //返回datatable
        public static DataTable SQlReturnData(string SQl, SqlCommand cmd)
        {
            // Runs the caller's prepared command and fills one table; parameters and transaction
            // come from cmd.
            DataTable res = new DataTable();
            SqlDataAdapter sqlda = new SqlDataAdapter();
            // CommandText is overwritten, so the same command can be reused for several queries in
            // turn.
            cmd.CommandText = SQl;
            log.Debug(SQl);
            // Fill opens and closes the connection itself only if it was closed, so a caller's
            // open connection and transaction stay in use.
            sqlda.SelectCommand = cmd;
            // If the command returns several result sets, only the first fills this table.
            sqlda.Fill(res);
            return res;
        }

        /// <summary>
        /// 查询MySql返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static DataSet ExecuteQueryMySql(string sql, string connectionString)
        {
            try
            {
                // A new MySQL connection per call; the adapter opens and closes it during Fill.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    // The sql is sent as given, with no parameters.
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        DataSet ds = new DataSet();
                        // The adapter wraps the command, so Fill runs that same sql.
                        MySqlDataAdapter adap = new MySqlDataAdapter(cmd);
                        // Each result set becomes its own table in the DataSet, so callers index
                        // the tables by order.
                        adap.Fill(ds);
                        return ds;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString() + Environment.NewLine + "异常SQL：" + Environment.NewLine + sql);
                throw;
            }
        }

        /// <summary>
        /// 接口签名：client_id、client_secret、timestamp依次拼接后MD5（32位小写）
        /// </summary>
        /// <param name="client_id"></param>
        /// <param name="client_secret"></param>
        /// <param name="timestamp">毫秒时间戳</param>
        /// <returns></returns>
        public static string ApiSign(string client_id, string client_secret, long timestamp)
        {
            // The timestamp is added in decimal text form, so id "a", secret "b" and timestamp 123
            // hash the string "ab123"; ToLower makes the output lowercase whatever case md5
            // returns.
            return SRMUser.Md5.md5(client_id + client_secret + timestamp, 32).ToLower();
        }

        /// <summary>
        /// 写文本日志：D:\插件日志\{txtName}\log{yy-MM-dd}.txt，写日志出错不影响作业
        /// </summary>
        /// <param name="input">日志内容</param>
        /// <param name="txtName">子目录名，可为空</param>
        public static void WriteLogFile(string input, string txtName)
        {
            try
            {
                // The root folder is fixed in code, so the machine must have a D: drive for any
                // log to be written.
                string writelog = @"D:\插件日志\";
                if (!Directory.Exists(writelog))
                {
                    Directory.CreateDirectory(writelog);
                }
                // An empty txtName leaves filepath equal to the root, so the file goes straight
                // into the root folder.
                string filepath = writelog + txtName;
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                // One file per day, named logyy-MM-dd.txt, with a two-digit year.
                string txtpath = filepath + "\\" + "log" + DateTime.Now.ToString("yy-MM-dd") + ".txt";
                FileInfo fileInfo = new FileInfo(txtpath);
                // Over 10 MB the day's file is moved aside and a new one is started.
                if (fileInfo.Exists && fileInfo.Length > 10485760)
                {
                    // The moved file keeps the .txt name and gains a .HHmmss suffix, so the next
                    // write starts a new file under the day's name.
                    File.Move(txtpath, txtpath + "." + DateTime.Now.ToString("HHmmss"));
                }
                // Opening with append true creates the file if needed and adds to its end.
                using (StreamWriter sw = new StreamWriter(txtpath, true))
                {
                    sw.WriteLine("*****************Start*****************");
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    sw.WriteLine(input);
                    sw.WriteLine("------------------END------------------------");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
