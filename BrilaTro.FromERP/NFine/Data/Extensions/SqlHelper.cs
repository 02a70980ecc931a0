/*
 * Static ADO.NET helpers for SQL Server that run text commands and stored procedures and read
 * results into DataSet, DataTable, DataRow or scalar values. Each call opens its own connection
 * inside a using block, builds a SqlCommand with the long timeout from CommandTimeout, and runs
 * it. Before parameters are attached, SetDBNull turns any null Value into DBNull. Methods without
 * a connection-string argument use DataCenterConnString, read from the "connstr" entry in the
 * application configuration. Other helpers test connection strings, run GO-separated scripts in
 * one transaction, and expand a comma-separated id list into parameters for an IN clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Configuration;

namespace NFine.Data.Extensions
{
    public static class SqlHelper
    {
        /// <summary>
        /// Read once when the class is initialized; if the "connstr" entry is absent, the first use
        /// of SqlHelper fails with a TypeInitializationException.
        /// </summary>
        public static string DataCenterConnString = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
        /// <summary>
        /// Returns a new, unopened connection on each call; the caller owns it and must dispose it.
        /// </summary>
        public static SqlConnection GetDataCenterConn()
        {
            return new SqlConnection(DataCenterConnString);
        }
        public static SqlConnection GetConnByString(string conn)
        {
            return new SqlConnection(conn);
        }
        /// <summary>
        /// 测试连接字符串是否正常
        /// </summary>
        /// <param name="connectionString"></param>
        public static bool TestConnectionString(string connectionString)
        {
            // Stays true only if both building the connection and opening it succeed; the
            // connection is disposed on either path by the using block.
            bool rtnb = true;
            try
            {
                // The outer catch covers the SqlConnection constructor, which throws for a
                // malformed connection string before Open is reached.
                using (SqlConnection conn = GetConnByString(connectionString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception)
                    {
                        rtnb = false;
                    }
                }
            }
            catch (Exception)
            {
                rtnb = false;
            }
            return rtnb;
        }

        /// <summary>
        /// Unlike the overload above, this one limits how long Open may wait and reports the
        /// failure text through errInfo, which is left unchanged when the test succeeds.
        /// </summary>
        public static bool TestConnectionString(string connectionString, int timeOut, ref string errInfo)
        {
            bool rtnb = true;

            // Any segment containing "timeout" is replaced by "Connection Timeout=N". If no
            // segment mentions a timeout, "Connection Timeout=N" is added.
            string[] strArr = connectionString.Split(';');
            List<string> tmpList = new List<string>();
            bool hasTimeout = false;
            foreach (string str in strArr)
            {
                if (str.ToLower().IndexOf("timeout") == -1)
                {
                    tmpList.Add(str);
                }
                else
                {
                    hasTimeout = true;
                    tmpList.Add(string.Format("Connection Timeout={0}", timeOut));
                }
            }
            // Example: "Server=a;Connect Timeout=30" with timeOut 5 becomes "Server=a;Connection
            // Timeout=5"; "Server=a" becomes "Server=a;Connection Timeout=5".
            if (!hasTimeout) tmpList.Add(string.Format("Connection Timeout={0}", timeOut));

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(string.Join(";", tmpList.ToArray()));
                conn.Open();
            }
            catch (Exception ex)
            {
                rtnb = false;
                errInfo = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
            return rtnb;
        }

        /// <summary>
        /// Value is in seconds, so 7200 allows two hours. AddTimeout applies it to commands and
        /// bulk copies.
        /// </summary>
        public static int CommandTimeout
        {
            get { return 7200; }
        }

        #region ExecuteNonQuery
        /// <summary>
        /// Runs a text command on the data-center connection and returns the number of rows
        /// affected. The spArr array itself must not be null, because its Length is read.
        /// </summary>
        public static int ExecuteNonQuery(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                // SetDBNull must run first: ADO.NET treats a parameter whose Value is null as not
                // supplied, and the server then reports it missing.
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same as the overload above, but against the given connection string instead of
        /// DataCenterConnString.
        /// </summary>
        public static int ExecuteNonQuery(string connStr, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                return command.ExecuteNonQuery();
            }
        }
        #endregion

        #region ExecuteScalar_ForProc
        /// <summary>
        /// Runs a stored procedure and returns the first column of the first row, or null when it
        /// returns no rows.
        /// </summary>
        public static object ExecuteScalar_ForProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(proc, conn).AddTimeout();
                command.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                object rtnValue = command.ExecuteScalar();
                return rtnValue;
            }
        }

        /// <summary>
        /// Identical to ExecuteScalar_ForProc except that the command keeps the SqlCommand default
        /// timeout of 30 seconds instead of CommandTimeout.
        /// </summary>
        public static object ExecuteScalar_ForProc_WithoutAddTimeout(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(proc, conn);
                command.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                object rtnValue = command.ExecuteScalar();
                return rtnValue;
            }
        }

        #endregion

        #region ExecuteScalar
        public static object ExecuteScalar(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                object rtnValue = command.ExecuteScalar();
                return rtnValue;
            }
        }
        #endregion

        #region GetDataSetByProc
        /// <summary>
        /// Each result set the procedure returns becomes one table in the DataSet, in the order
        /// they are returned.
        /// </summary>
        public static DataSet GetDataSetByProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(proc, conn).AddTimeout();
                command.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                // The connection is already open, so Fill leaves it open; the using block closes
                // it after the DataSet is returned.
                SqlDataAdapter adpter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                adpter.Fill(ds);
                return ds;
            }
        }
        #endregion

        #region GetDataTableByProc
        public static DataTable GetDataTableByProc(string proc, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(proc, conn).AddTimeout();
                command.CommandType = CommandType.StoredProcedure;
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                // Only the first result set is kept in the returned table.
                DataTable dt = command.ExecuteDataTable();
                return dt;
            }
        }
        #endregion

        #region GetDataRowByProc
        //执行存储过程查询一行数据
        public static DataRow GetDataRowByProc(string proc, params SqlParameter[] spArr)
        {
            // Returns null when the procedure yields no rows; any rows after the first are
            // discarded.
            DataTable dt = GetDataTableByProc(proc, spArr);
            if (dt == null || dt.Rows.Count == 0) return null;
            return dt.Rows[0];
        }
        #endregion

        #region GetDataSetBySql
        public static DataSet GetDataSetBySql(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                SqlDataAdapter adpter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                adpter.Fill(ds);
                return ds;
            }
        }
        #endregion

        #region GetDataTableBySql
        public static DataTable GetDataTableBySql(string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetDataCenterConn())
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                DataTable dt = command.ExecuteDataTable();
                return dt;
            }
        }
        #endregion

        #region GetDataRowBySql
        public static DataRow GetDataRowBySql(string sql, params SqlParameter[] spArr)
        {
            DataTable dt = GetDataTableBySql(sql, spArr);
            if (dt == null || dt.Rows.Count == 0) return null;
            return dt.Rows[0];
        }
        #endregion

        #region 从DataRow取值，处理DBNull
        /// <summary>
        /// These getters return replaceValue when the column holds DBNull; fieldName or idx must
        /// name an existing column, or the DataRow indexer throws.
        /// </summary>
        public static object GetValue(DataRow dr, string fieldName, object replaceValue)
        {
            if (dr.IsNull(fieldName)) return replaceValue;
            return dr[fieldName];
        }

        public static object GetValue(DataRow dr, int idx, object replaceValue)
        {
            if (dr.IsNull(idx)) return replaceValue;
            return dr[idx];
        }

        /// <summary>
        /// Non-null values go through Convert.ToString, so numbers and dates come back in the
        /// current culture's format.
        /// </summary>
        public static string GetString(DataRow dr, string fieldName, string replaceValue)
        {
            if (dr.IsNull(fieldName)) return replaceValue;
            return Convert.ToString(dr[fieldName]);
        }

        public static string GetString(DataRow dr, int idx, string replaceValue)
        {
            if (dr.IsNull(idx)) return replaceValue;
            return Convert.ToString(dr[idx]);
        }

        /// <summary>
        /// Convert.ToDateTime parses strings and throws when a stored value cannot be converted to
        /// DateTime.
        /// </summary>
        public static DateTime GetDateTime(DataRow dr, string fieldName, DateTime replaceValue)
        {
            if (dr.IsNull(fieldName)) return replaceValue;
            return Convert.ToDateTime(dr[fieldName]);
        }

        public static DateTime GetDateTime(DataRow dr, int idx, DateTime replaceValue)
        {
            if (dr.IsNull(idx)) return replaceValue;
            return Convert.ToDateTime(dr[idx]);
        }

        #endregion

        #region ExecuteScalarWithConn
        /// <summary>
        /// The WithConn methods mirror the data-center versions but open a connection from
        /// connString for this call only.
        /// </summary>
        public static object ExecuteScalarWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                object rtnValue = command.ExecuteScalar();
                return rtnValue;
            }
        }
        #endregion ExecuteScalarWithConn

        #region ExecuteNonQueryWithConn
        public static int ExecuteNonQueryWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                return command.ExecuteNonQuery();
            }
        }
        #endregion ExecuteNonQueryWithConn

        #region GetDataTableBySqlWithConn
        public static DataTable GetDataTableBySqlWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn).AddTimeout();
                if (spArr.Length > 0) command.Parameters.AddRange(spArr.SetDBNull());
                DataTable dt = command.ExecuteDataTable();
                return dt;
            }
        }

        //执行sql查询一行数据
        public static DataRow GetDataRowBySqlWithConn(string connString, string sql, params SqlParameter[] spArr)
        {
            DataTable dt = GetDataTableBySqlWithConn(connString, sql, spArr);
            if (dt == null || dt.Rows.Count == 0) return null;
            return dt.Rows[0];
        }
        #endregion

        #region ExecuteNonQueryWithConnAndSqlFilePath

        /// <summary>
        /// Reads the whole file as text and runs it as a GO-separated script; File.ReadAllText
        /// throws if the path does not exist.
        /// </summary>
        public static bool ExecuteNonQueryWithConnAndSqlFilePath(string connString, string filePath)
        {
            string sql = File.ReadAllText(filePath);
            return ExecuteNonQueryWithConnAndGO(connString, sql);
        }

        public static bool ExecuteNonQueryWithConnAndGO(string connString, string sql)
        {
            bool rtn = true;
            // Splits only on a line that holds GO alone, so the word GO inside a statement, string
            // literal or comment on a line with other text does not split.
            string[] sqlList = Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            using (SqlConnection conn = GetConnByString(connString))
            {
                conn.Open();
                // One command object is reused for every batch, so all batches share the same
                // connection, transaction and timeout.
                SqlCommand command = new SqlCommand().AddTimeout();
                command.Connection = conn;
                // Every batch runs in this transaction, so the script is applied completely or not
                // at all.
                SqlTransaction tran = conn.BeginTransaction();
                command.Transaction = tran;
                try
                {
                    for (int i = 0; i < sqlList.Length; i++)
                    {
                        string item = sqlList[i];
                        // Skips empty pieces, pieces with at most one non-blank character, and
                        // pieces made only of semicolons; for example "\n;\n" trims to ";" and is
                        // not sent.
                        if (item.Trim().Length > 1 && item.Trim().Replace(";", "") != "")
                        {
                            command.CommandText = item;
                            command.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                }
                catch (SqlException ex)
                {
                    tran.Rollback();
                    rtn = false;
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
            return rtn;
        }

        #endregion

        /// <summary>
        /// Builds a parameter set to DBNull when the value is null or its text is empty; in that
        /// case dbType is not applied and the type is left to ADO.NET.
        /// </summary>
        public static SqlParameter SetSqlParameter(string parameterName, object value, SqlDbType dbType)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return new SqlParameter(parameterName, DBNull.Value);
            }

            SqlParameter para = new SqlParameter(parameterName, value);
            para.SqlDbType = dbType;

            return para;
        }


        public static DataTable GetDataTableWithIn(string sql, string ids, SqlDbType idDbType)
        {
            SqlParameter[] paras = GetWithInSqlParameters(ref sql, ids, idDbType);

            return GetDataTableBySql(sql, paras);
        }

        public static int ExecuteNonQueryWithIn(string sql, string ids, SqlDbType idDbType)
        {
            SqlParameter[] paras = GetWithInSqlParameters(ref sql, ids, idDbType);

            return ExecuteNonQuery(sql, paras);
        }

        /// <summary>
        /// The sql text must contain the {0} placeholder where the list belongs, and any literal
        /// braces in it must be doubled, because string.Format rewrites the whole string.
        /// </summary>
        public static SqlParameter[] GetWithInSqlParameters(ref string sql, string ids, SqlDbType idDbType)
        {
            // For null or empty ids the list becomes NULL, which matches no row.
            if (string.IsNullOrEmpty(ids))
            {
                sql = string.Format(sql, "NULL");
                return new SqlParameter[0];
            }
            // Entries are not trimmed or deduplicated; an empty entry such as the middle of "3,,5"
            // still gets a parameter, which SetSqlParameter sets to DBNull.
            string[] idList = ids.Split(',');

            StringBuilder sb = new StringBuilder();

            List<SqlParameter> paraList = new List<SqlParameter>();

            for (int i = 0; i < idList.Length; i++)
            {
                string id = idList[i];
                // Names are numbered by position, so ids "3,5,9" yield @id0, @id1 and @id2.
                string paraName = string.Format("@id{0}", i);
                sb.AppendFormat("{0},", paraName);
                paraList.Add(SetSqlParameter(paraName, id, idDbType));
            }

            // For "3,5,9" the text "WHERE Id IN ({0})" becomes "WHERE Id IN (@id0,@id1,@id2)",
            // with values 3, 5 and 9 bound as idDbType.
            sql = string.Format(sql, sb.ToString().TrimEnd(','));

            return paraList.ToArray();
        }
    }
}
