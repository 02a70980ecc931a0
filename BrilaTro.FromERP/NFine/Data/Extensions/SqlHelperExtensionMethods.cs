/*
 * Fluent extension helpers used by SqlHelper: each one changes the object it is given and returns
 * that same object, so calls can chain onto new SqlCommand(...) or onto a parameter array.
 * AddTimeout applies SqlHelper.CommandTimeout, and SetDBNull readies parameter arrays before they
 * are added.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace NFine.Data.Extensions
{
    public static class SqlHelperExtensionMethods
    {
        /// <summary>
        /// AddTimeout
        /// </summary>
        /// <param name="cmd"></param>
        public static SqlCommand AddTimeout(this SqlCommand cmd)
        {
            cmd.CommandTimeout = SqlHelper.CommandTimeout;
            return cmd;
        }

        public static SqlBulkCopy AddTimeout(this SqlBulkCopy bulkCopy)
        {
            bulkCopy.BulkCopyTimeout = SqlHelper.CommandTimeout;
            return bulkCopy;
        }


        /// <summary>
        /// 执行Sql并返回DataTable
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(this SqlCommand cmd)
        {
            // Fill opens and closes the command's connection itself only when it is closed; an
            // open connection is left open.
            DataTable dt = new DataTable();
            using (SqlDataAdapter adpter = new SqlDataAdapter(cmd))
            {
                adpter.Fill(dt);
            }
            return dt;
        }



        /// <summary>
        /// SqlParameter  SetValue
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        public static SqlParameter SetValue(this SqlParameter sp, object value)
        {
            sp.Value = value;
            return sp;
        }

        /// <summary>
        /// SqlParameter  Set DbType
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        public static SqlParameter SetSqlDbType(this SqlParameter sp, SqlDbType dbType)
        {
            sp.SqlDbType = dbType;
            return sp;
        }

        /// <summary>
        /// SqlParameter  SetDBNull
        /// </summary>
        /// <param name="spArr"></param>
        public static SqlParameter[] SetDBNull(this SqlParameter[] spArr)
        {
            // Changes the given parameters in place and returns the same array, null or empty
            // arrays included.
            if (spArr == null || spArr.Length == 0) return spArr;
            for (int i = 0; i < spArr.Length; i++)
            {
                SqlParameter sp = spArr[i];
                // Only null is replaced; values already set, including DBNull, stay as they are.
                if (sp.Value == null) sp.Value = DBNull.Value;
            }
            return spArr;
        }

    }
}
