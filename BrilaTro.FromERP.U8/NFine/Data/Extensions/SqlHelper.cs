/*
 * Wraps ADO.NET access to SQL Server in static helpers. Each helper opens its own connection, runs
 * one statement or stored procedure, and returns a row count, a scalar, a DataSet, a DataTable or
 * the first DataRow. Most helpers use the connection string read once from the "connstr" config
 * entry, and the WithConn variants take one as an argument. Commands go through AddTimeout, which
 * applies the shared two-hour CommandTimeout, and parameter arrays go through SetDBNull so that
 * null values are sent as DBNull. GetWithInSqlParameters turns a comma-separated id list into
 * numbered IN-clause parameters, and the DataRow readers replace DBNull with a caller-supplied
 * default.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace NFine.Data.Extensions
{
    /// <summary>
    /// 操作数据库公用类 [引用System.Data.SqlClient.SqlParameter]
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// This static field is read from the "connstr" entry when the class is first used. If that
        /// entry is missing, reading ConnectionString on the null entry throws inside the type
        /// initializer, so every SqlHelper member fails. The field is public and writable, and each
        /// GetDataCenterConn call uses whatever value it holds at that moment.
        /// </summary>
        public static string DataCenterConnString = ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;

        /// <summary>
        /// 默认数据库连接.
        /// </summary>
        /// <returns></returns>
        public static SqlConnection GetDataCenterConn()
        {
            // Returns a new, unopened connection. Callers must open it themselves and own its
            // disposal, which is why every helper below wraps it in a using block.
            return new SqlConnection(DataCenterConnString);
        }

        /// <summary>
        /// 根据指定数据库连接串打开数据库连接
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static SqlConnection GetConnByString(string conn)
        {
            return new SqlConnection(conn);
        }

        /// <summary>
        /// 测试给定的SQL Server数据库的连接
        /// </summary>
        /// <param name="connectionString">给定的SQL Server数据库的连接字符串</param>
        /// <returns>返回true或者false</returns>
        public static bool TestConnectionString(string connectionString)
        {
            // Starts optimistic and is cleared by either catch. A malformed string fails in the
            // SqlConnection constructor and is caught by the outer catch, while an unreachable
            // server fails in Open and is caught by the inner one.
            bool result = true;
            try
            {
                using (SqlConnection conn = GetConnByString(connectionString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 测试数据库链接字符串是否可以打开，并挡给定时间超时的时候会返回错误信息
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="timeOut"></param>
        /// <param name="errInfo"></param>
        /// <returns></returns>
        public static bool TestConnectionString(string connectionString, int timeOut, ref string errInfo)
        {
            bool flag = true;
            // Rebuilds the connection string segment by segment so that the caller's timeOut
            // decides how long Open may wait. Example: "Server=a;Connect Timeout=5" with timeOut 3
            // becomes "Server=a;Connection Timeout=3".
            string[] conns = connectionString.Split(';');

            List<string> list = new List<string>();
            bool hasTimeout = false;

            foreach (string item in conns)
            {
                // The match is case-insensitive and looks at the whole segment, key and value
                // alike. Any segment containing "timeout" anywhere is replaced by the new setting.
                if (item.ToLower().IndexOf("timeout") == -1)
                {
                    list.Add(item);
                }
                else
                {
                    hasTimeout = true;
                    list.Add(string.Format("Connection Timeout={0}", timeOut));
                }
            }

            // When no segment mentioned a timeout, the setting is appended. Either way, the
            // rebuilt string carries the caller's timeOut.
            if (!hasTimeout)
            {
                list.Add(string.Format("Connection Timeout={0}", timeOut));
            }

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(string.Join(";", list.ToArray()));
                conn.Open();
            }
            catch (Exception ex)
            {
                flag = false;
                // errInfo is written only on failure. On success it keeps whatever value the
                // caller passed in.
                errInfo = ex.Message;
            }
            finally
            {
                // Runs even when construction threw, in which case conn is still null. An opened
                // connection is closed and released here, because no using block covers it.
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return flag;
        }

        /// <summary>
        /// 因业务需求修改执行SQL时的过期时间设置
        /// </summary>
        public static int CommandTimeout
        {
            get
            {
                // The value is in seconds: 60 * 120 = 7200, which is two hours. Every command
                // passed through AddTimeout, and every SqlBulkCopy, waits this long before timing
                // out.
                return 60 * 120;
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="sql">SQL语句（T-SQL语句）</param>
        /// <returns>影响的记录数</returns>
        public static int ExecuteNonQuery(string sql, params SqlParameter[] spArr)
        {
            // The connection lives only for this call. The command runs in autocommit mode, so
            // each statement commits on its own.
            using (SqlConnection connection = GetDataCenterConn())
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(sql, connection).AddTimeout();
                if (spArr.Length > 0)
                {
                    // SetDBNull changes the caller's SqlParameter objects in place before they are
                    // attached to this command.
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="sql">SQL语句（T-SQL语句）</param>
        /// <returns>影响的记录数</returns>
        public static int ExecuteNonQuery(string connStr, string sql, params SqlParameter[] spArr)
        {
            // Same as the overload above, but it connects with the given string instead of the
            // config entry.
            using (SqlConnection connection = new SqlConnection(connStr))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(sql, connection).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回存储过程中SELECT语句中的首行首列，没有则为NULL</returns>
        public static object ExecuteScalar_ForProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection connection = GetDataCenterConn())
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(proc, connection).AddTimeout();
                // With CommandType.StoredProcedure, proc must be just the procedure name, and the
                // parameters are bound by their names.
                cmd.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回存储过程中SELECT语句中的首行首列，没有则为NULL</returns>
        public static object ExecuteScalar_ForProc_WithoutAddTimeout(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection connection = GetDataCenterConn())
            {
                connection.Open();
                // No AddTimeout here, so this command keeps the SqlCommand default of 30 seconds
                // instead of the two-hour CommandTimeout.
                SqlCommand cmd = new SqlCommand(proc, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数,SqlParameter数组参数形式
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回整型（INT）</returns>
        public static object ExecuteScalar(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection connection = GetDataCenterConn())
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand(sql, connection).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 通过存储过程、结果集（多个select）和参数获取DataSet
        /// </summary>
        /// <param name="proc">控制存储过程</param>
        /// <returns>DataSet</returns>
        public static DataSet GetDataSetByProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                cmd.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                // Fill returns one DataTable per result set, named Table, Table1 and so on by
                // default. The DataSet is disconnected, so it stays usable after the using block
                // closes the connection.
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 通过存储过程和参数获取DataTable
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回DataTable</returns>
        public static DataTable GetDataTableByProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(proc, conn).AddTimeout();
                cmd.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                // ExecuteDataTable keeps only the first result set. Any later SELECTs in the
                // procedure are dropped.
                return cmd.ExecuteDataTable();
            }
        }

        /// <summary>
        /// 通过存储过程和参数获取DataRow
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回DataRow</returns>
        public static DataRow GetDataRowByProc(string proc, params SqlParameter[] spArr)
        {
            DataTable dt = GetDataTableByProc(proc, spArr);
            // Returns null when the procedure yields no rows. Otherwise it returns the first row,
            // which still belongs to its DataTable, and any further rows are ignored.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// 通过SQL语句，获取结果集（多个select）和参数获取DataSet
        /// </summary>
        /// <param name="sql">控制存储过程</param>
        /// <returns>DataSet</returns>
        public static DataSet GetDataSetBySql(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                // This is the ad-hoc SQL counterpart of GetDataSetByProc. Multiple SELECTs in sql
                // become separate tables in the DataSet.
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                sda.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 通过SQL语句和参数获取DataTable
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回DataTable</returns>
        public static DataTable GetDataTableBySql(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteDataTable();
            }
        }

        /// <summary>
        /// 通过SQL语句和参数获取DataRow
        /// </summary>
        /// <param name="proc">存储过程名称</param>
        /// <returns>返回DataTable</returns>
        public static DataRow GetDataRowBySql(string sql, params SqlParameter[] spArr)
        {
            // Returns null when the query returns nothing, so callers must check before reading
            // columns.
            DataTable dt = GetDataTableBySql(sql, spArr);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// 获取指定字段的Value，则会处理DBNull，别名为GetDrValue
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldName"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static object GetValue(DataRow dr, string fieldName, object replaceValue)
        {
            // IsNull throws when fieldName is not a column of the row, so replaceValue only covers
            // DBNull and not a missing column.
            if (dr.IsNull(fieldName))
            {
                return replaceValue;
            }
            else
            {
                return dr[fieldName];
            }
        }

        /// <summary>
        /// 根据指定列索引，获取对应Value，若该列为DBNull则以replaceValue替代
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="idx"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static object GetValue(DataRow dr, int idx, object replaceValue)
        {
            // Same rule as the name-based overload, but the column is found by its zero-based
            // index. An index outside the row's columns throws.
            if (dr.IsNull(idx))
            {
                return replaceValue;
            }
            else
            {
                return dr[idx];
            }
        }

        /// <summary>
        /// 获取指定字段
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldName"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static string GetString(DataRow dr, string fieldName, string replaceValue)
        {
            if (dr.IsNull(fieldName))
            {
                return replaceValue;
            }
            else
            {
                // Non-string columns are converted with Convert.ToString, so numbers and dates
                // come back in the current culture's format.
                return Convert.ToString(dr[fieldName]);
            }
        }

        /// <summary>
        /// 获取指定字段
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldName"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static string GetString(DataRow dr, int idx, string replaceValue)
        {
            if (dr.IsNull(idx))
            {
                return replaceValue;
            }
            else
            {
                return Convert.ToString(dr[idx]);
            }
        }

        /// <summary>
        /// 获取指定字段的标准时间，则会处理DBNull
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="fieldName"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(DataRow dr, string fieldName, DateTime replaceValue)
        {
            if (dr.IsNull(fieldName))
            {
                return replaceValue;
            }
            else
            {
                // Converts with Convert.ToDateTime. A DateTime column is returned as it is, and a
                // string column is parsed using the current culture, throwing if it cannot be
                // parsed.
                return Convert.ToDateTime(dr[fieldName]);
            }
        }

        /// <summary>
        /// 获取DataRow指定列的Value，同时将null值，以replaceValue代替
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="idx"></param>
        /// <param name="replaceValue"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(DataRow dr, int idx, DateTime replaceValue)
        {
            if (dr.IsNull(idx))
            {
                return replaceValue;
            }
            else
            {
                return Convert.ToDateTime(dr[idx]);
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回影响的记录数</returns>
        public static object ExecuteScalarWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            // Despite its summary, this returns the first column of the first row, or null when
            // there is none. It does not return a row count.
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回影响的记录数</returns>
        public static int ExecuteNonQueryWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 返回DataTable
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sql"></param>
        /// <param name="spArr"></param>
        /// <returns></returns>
        public static DataTable GetDataTableBySqlWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0)
                {
                    cmd.Parameters.AddRange(spArr.SetDBNull());//如果参数值是NULL，则转化为DBNull
                }
                return cmd.ExecuteDataTable();
            }
        }

        /// <summary>
        /// 返回DataRow
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sql"></param>
        /// <param name="spArr"></param>
        /// <returns></returns>
        public static DataRow GetDataRowBySqlWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            // Returns null when the query returns no rows. Otherwise it returns the first row of
            // the table from GetDataTableBySqlWithConn.
            DataTable dt = GetDataTableBySqlWithConn(connString, sql, spArr);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.Rows[0];
        }

        /// <summary>
        /// 根据指定Sql脚本路径，循环执行Sql语句，并处理在遇到"GO"的情况下异常
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool ExecuteNonQueryWithConnAndSqlFilePath(string connString, string filePath)
        {
            // The whole file is read into memory and handed to ExecuteNonQueryWithConnAndGO, so
            // the GO splitting and the single transaction apply to it too.
            string fileContent = File.ReadAllText(filePath);

            return ExecuteNonQueryWithConnAndGO(connString, fileContent);
        }

        /// <summary>
        /// 根据给定SQL语句，循环执行Sql语句，并处理在遇到"GO"的情况下异常
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool ExecuteNonQueryWithConnAndGO(string connString, string sql)
        {
            //分割SQL脚本中的GO替代语句;
            bool flag = true;
            // Splits on GO as a whole word in any letter case. Example: "CREATE TABLE A(x
            // int)\nGO\nINSERT A VALUES(1)" yields two batches, with the separators removed.
            string[] sqlArr = System.Text.RegularExpressions.Regex.Split(sql, @"\bGO\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand().AddTimeout();
                cmd.Connection = conn;
                // All batches share one transaction on one command, so the script either commits
                // as a whole or is rolled back as a whole when a SqlException occurs.
                SqlTransaction tran = conn.BeginTransaction();
                cmd.Transaction = tran;
                try
                {
                    foreach (string text in sqlArr)
                    {
                        // Skips pieces that are blank, a single character, or only semicolons and
                        // whitespace. A trailing GO, for example, leaves a piece holding just a
                        // line break, and that piece is not sent.
                        if (text.Trim().Length > 1 && text.Trim().Replace(";", "") != "")
                        {
                            cmd.CommandText = text;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                }
                catch (SqlException ex)
                {
                    tran.Rollback();
                    flag = false;
                    // The caller receives a plain Exception that carries only the SQL error
                    // message. The rollback has already run before this throw.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 设置通用的参数类
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static SqlParameter SetSqlParameter(string parameterName, object value, SqlDbType dbType)
        {
            // A null value, or one whose text is empty, becomes DBNull without any SqlDbType set.
            // So an empty string is stored as NULL rather than as ''.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return new SqlParameter(parameterName, DBNull.Value);
            }

            return new SqlParameter(parameterName, value) { SqlDbType = dbType };
        }

        /// <summary>
        /// 带Where InId的DataTable操作
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ids"></param>
        /// <param name="idDbType"></param>
        /// <returns></returns>
        public static DataTable GetDataTableWithIn(string sql, string ids, SqlDbType idDbType)
        {
            // sql must contain a {0} placeholder where the IN list goes. This call rewrites sql
            // before the query runs.
            SqlParameter[] spArr = GetWithInSqlParameters(ref sql, ids, idDbType);

            return GetDataTableBySql(sql, spArr);
        }

        /// <summary>
        /// 带Where InId的ExecuteNonQuery操作，原(sql中需要包含WhereIn操作)
        /// </summary>
        /// <param name="sql">SQL脚本，要求必须含WhereIn操作</param>
        /// <param name="ids">将要执行InSql的数据</param>
        /// <param name="idDbType">InSql中数据的数据库类型</param>
        /// <returns></returns>
        public static int ExecuteNonQueryWithIn(string sql, string ids, SqlDbType idDbType)
        {
            // Works the same way as GetDataTableWithIn, but runs the expanded statement as a
            // non-query on the default connection and returns the row count.
            SqlParameter[] spArr = GetWithInSqlParameters(ref sql, ids, idDbType);

            return SqlHelper.ExecuteNonQuery(sql, spArr);
        }

        /// <summary>
        /// 获取WithIn对应的SQL脚本和参数
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ids"></param>
        /// <param name="idDbType"></param>
        /// <returns></returns>
        public static SqlParameter[] GetWithInSqlParameters(ref string sql, string ids, SqlDbType idDbType)
        {
            // With no ids, the placeholder becomes NULL, so "IN ({0})" turns into "IN (NULL)",
            // which matches no rows, and no parameters are returned.
            if (string.IsNullOrEmpty(ids))
            {
                sql = string.Format(sql, "NULL");
                return new SqlParameter[0];
            }

            // Items are neither trimmed nor de-duplicated. "3, 3" yields two parameters with the
            // values "3" and " 3".
            string[] idArr = ids.Split(',');
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> listSp = new List<SqlParameter>();

            for (int i = 0; i < idArr.Length; i++)
            {
                string item = idArr[i];
                // Example: ids "3,7" on "WHERE Id IN ({0})" produces "WHERE Id IN (@id0,@id1)",
                // with @id0 = "3" and @id1 = "7", both typed as idDbType.
                string inName = string.Format("@id{0}", i);
                sb.AppendFormat("{0},", inName);
                listSp.Add(SetSqlParameter(inName, item, idDbType));
            }

            // string.Format also treats any other braces in sql as format items, so literal braces
            // in the statement must be written doubled.
            sql = string.Format(sql, sb.ToString().TrimEnd(','));

            return listSp.ToArray();
        }
    }

    /// <summary>
    /// Fluent helpers used by SqlHelper. Each one returns the object it was given so that calls can
    /// be chained.
    /// </summary>
    public static class SqlHelperExtensionMethods
    {
        public static SqlCommand AddTimeout(this SqlCommand cmd)
        {
            // Reads the shared two-hour value on each call and overwrites any timeout the command
            // already had.
            cmd.CommandTimeout = SqlHelper.CommandTimeout;
            return cmd;
        }

        public static SqlBulkCopy AddTimeout(this SqlBulkCopy bulkCopy)
        {
            // Applies the same two-hour value to a bulk copy through BulkCopyTimeout, which is
            // also in seconds.
            bulkCopy.BulkCopyTimeout = SqlHelper.CommandTimeout;
            return bulkCopy;
        }

        public static DataTable ExecuteDataTable(this SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            // The adapter opens the command's connection if it is closed and restores that state
            // afterwards. Only the first result set is loaded into the table.
            using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
            {
                adp.Fill(dt);
            }

            return dt;
        }

        /// <summary>
        /// 设置sql值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SqlParameter SetValue(this SqlParameter sp, object value)
        {
            // Sets the value with no null handling. A null set here is only turned into DBNull
            // when the array later passes through SetDBNull.
            sp.Value = value;
            return sp;
        }

        /// <summary>
        /// 设置DbType
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static SqlParameter SetSqlDbType(this SqlParameter sp, SqlDbType dbType)
        {
            sp.SqlDbType = dbType;
            return sp;
        }

        /// <summary>
        /// 设置DBNull
        /// </summary>
        /// <param name="spArr"></param>
        /// <returns></returns>
        public static SqlParameter[] SetDBNull(this SqlParameter[] spArr)
        {
            // A null or empty array is returned as it is, which lets callers pass it straight to
            // AddRange without a check.
            if (spArr == null || spArr.Length == 0)
            {
                return spArr;
            }

            for (int i = 0; i < spArr.Length; i++)
            {
                SqlParameter sp = spArr[i];
                // Only C# null is replaced. Empty strings and values that are already DBNull are
                // left alone, unlike SetSqlParameter, which also turns empty text into DBNull.
                if (sp.Value == null)
                {
                    sp.Value = DBNull.Value;
                }
            }

            return spArr;
        }
    }
}
