/*
 * Copies supplier master data from an ERP database into the LANTAVIAVendor table, once per tenant.
 * Quartz calls Execute(context), which takes a shared lock and then runs the parameterless
 * Execute. That method walks the tenants from LANTAVIAHelper.GetERPDB and builds one SQL batch per
 * tenant. Each batch stages changed suppliers in #TempVendor, deletes local vendors the ERP no
 * longer has, updates existing rows and inserts new ones. It then runs the batch through
 * LANTAVIAHelper.ExecuteDate.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;

namespace BrilaTro.FromERP.U8
{
    //供应商档案：U8.供应商档案 ->WMS.供应商档案
    public class LANTAVIAVendor : IJob
    {
        /// <summary>
        /// The lock object is static, so every instance of this job in the process shares it, and
        /// runs never overlap.
        /// </summary>
        private static Object key = new Object();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point. Exceptions are logged and swallowed so the scheduler never sees a
        /// failure from this job.
        /// </summary>
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Any exception stops the whole loop, so tenants after a failing one are skipped until the
        /// next run.
        /// </summary>
        public void Execute()
        {
            try
            {

                string connectstring = LANTAVIAHelper.GetConnectString();

                string NameSpace = this.GetType().Namespace;


                DataTable dtdb = LANTAVIAHelper.GetERPDB(connectstring);
                foreach (DataRow dr in dtdb.Rows)
                {
                    // Extra select columns for this tenant, each prefixed with a comma so they can
                    // follow the fixed column list at placeholder {2}.
                    string zdsql = "";

                    DataTable dttemp = LANTAVIAHelper.GetConfigStr(connectstring, "LANTAVIAVendor", dr["TenantCode"].ToString());

                    foreach (DataRow dr1 in dttemp.Rows)
                    {
                        // An empty ERPColumn yields an empty-string column. For example, rows
                        // (A40.Memo, Remark) and ("", Free2) build ",A40.Memo AS Remark,'' AS
                        // Free2".
                        if (dr1["ERPColumn"].ToString() == "")
                        {
                            zdsql = zdsql + ",'' AS " + dr1["WMSColumn"].ToString();
                        }
                        else
                        {
                            zdsql = zdsql + "," + dr1["ERPColumn"].ToString() + " AS " + dr1["WMSColumn"].ToString();
                        }

                    }

                    // The configured database name is a format string filled with the tenant id,
                    // giving the ERP database that {1} points at.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];

                    string TenantId = dr["TenantId"].ToString();
                    string TenantCode = dr["TenantCode"].ToString();
                    string ERPID = dr["ErpID"].ToString();
                    // Per-tenant job name, for example "LANTAVIAVendor" plus tenant code "T01"
                    // gives "LANTAVIAVendorT01". It is passed to LANTAVIAHelper.Time.
                    string JobName = this.GetType().Name + TenantCode;
                    ERPDB = string.Format(ERPDB, TenantId);

                    // Placeholders are filled only at the final string.Format: {0} tenant id, {1}
                    // ERP database, {2} extra columns, {3} ERP organization id. @LastTime limits
                    // the staging to suppliers modified since that time. If nothing qualifies,
                    // RETURN ends the whole batch, so the delete, update and insert below are
                    // skipped as well.
                    string sql = @"select distinct
                                        A40.Code AS cVenCode ,
                                        A41.Name AS cVenName ,
                                        A40.ShortName AS cVenAbbName ,
                                        isnull(A44.Code,'') AS cVCCode ,
                                        isnull(A45.Name,'') AS cVCName ,
                                        '' AS cVenAddress ,
                                        '' AS cVenRegCode ,
                                        '' AS cVenBank  ,
                                        '' AS cVenAccount ,
                                        '' AS dVenDevDate ,
                                        '' AS cVenLPerson ,
                                        '' AS cVenPhone ,
                                        '' AS cVenEmail ,
                                        A50.name AS cVenPerson ,
                                        A49.DefaultPhoneNum AS cVenHand ,
                                        1 AS iVenDisRate ,
                                        '' AS iVenCreLine ,
                                        '' AS iVenCreDate ,
                                        '' AS cVenPayCond ,
                                        '' AS cPayName ,
                                        A47.Name AS cVenExch_name ,
                                        '' AS Free1 ,
                                        A40.ModifiedOn AS MTIME
                                        ,'{0}' as TenantId 
                                         {2}
                                        INTO #TempVendor
                                        from {1}.dbo.CBO_Supplier A40 
                                        LEFT JOIN {1}.dbo.CBO_Supplier_Trl A41 ON ( A40.ID = A41.ID AND A41.SysMLFlag = 'zh-CN')
                                        LEFT JOIN {1}.dbo.CBO_SupplierContact  A48 ON A48.Supplier=A40.ID AND A48.Effective_IsEffective=1 AND A40.org=A48.org
										LEFT JOIN {1}.dbo.Base_Contact A49 ON  A49.ID=A48.Contact
									    LEFT JOIN {1}.dbo.Base_Contact_Trl A50 ON ( A49.ID = A50.ID AND A50.SysMLFlag = 'zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Organization] AS A42 ON ( A40.[Org] = A42.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS A43 ON ( A42.[ID] = A43.[ID] AND A43.SysMLFlag = 'zh-CN')  
                                        LEFT JOIN {1}.dbo.[CBO_SupplierCategory] AS A44 ON (A44.[ID] = A40.[Category])
                                        LEFT JOIN {1}.dbo.[CBO_SupplierCategory_Trl] AS A45 ON (A45.[ID] = A44.[ID] AND A45.SysMLFlag = 'zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Currency] AS A46 ON (A46.[ID] = A40.[CheckCurrency] )
                                        LEFT JOIN {1}.dbo.[Base_Currency_Trl] AS A47 ON (A47.[ID] = A46.[ID] AND A47.SysMLFlag = 'zh-CN')
                                        where A40.ModifiedOn>=@LastTime AND A42.ID='{3}'
                                        ORDER BY A40.Code

                                        IF NOT EXISTS(SELECT * FROM #TempVendor)
                                        RETURN";

                    // The returned SQL replaces the batch built so far.
                    sql = LANTAVIAHelper.Time(NameSpace, JobName, TenantId, sql, "#TempVendor");
                    // Deletes this tenant's vendors whose code no longer matches any
                    // CBO_Supplier.Code. The commented-out DELETE line still contains {1}, so it
                    // also passes through string.Format.
                    sql += @"--删除数据
                               -- DELETE LANTAVIAVendor WHERE VenCode NOT IN (SELECT cVenCode FROM {1}.dbo.Vendor)

SELECT  a.VenCode INTO #tableLANTAVIAVendor
FROM LANTAVIAVendor a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_Supplier] b With(NoLock) ON a.VenCode=b.Code
		WHERE a.TenantId='{0}' and b.Code IS NULL  

	DELETE LANTAVIAVendor 
	WHERE TenantId='{0}' and  VenCode IN ( SELECT VenCode from #tableLANTAVIAVendor)

                                ";

                    // Maps each target column to the source expression for it; UpdateSQL and
                    // InsertSQL build their column lists from this map.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("VenName", "a.cVenName");
                    dic.Add("VenAbbName", "a.cVenAbbName");
                    dic.Add("VCCode", "a.cVCCode");
                    dic.Add("VCName", "a.cVCName");
                    dic.Add("VenAddress", "a.cVenAddress");
                    dic.Add("VenRegCode", "a.cVenRegCode");
                    dic.Add("VenBank", "a.cVenBank");
                    dic.Add("VenAccount", "a.cVenAccount");
                    dic.Add("VenDevDate", "a.dVenDevDate");
                    dic.Add("VenLPerson", "a.cVenLPerson");
                    dic.Add("VenPhone", "a.cVenPhone");
                    dic.Add("VenEmail", "a.cVenEmail");
                    dic.Add("VenPerson", "a.cVenPerson");
                    dic.Add("VenHand", "a.cVenHand");
                    dic.Add("VenDisRate", "a.iVenDisRate");
                    dic.Add("VenCreLine", "a.iVenCreLine");
                    dic.Add("VenCreDate", "a.iVenCreDate");
                    dic.Add("VenPayCond", "a.cVenPayCond");
                    dic.Add("VenPayName", "a.cPayName");
                    dic.Add("VenExchname", "a.cVenExch_name");
                    dic.Add("CreationTime", "GetDate()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    // Configured WMS columns are copied straight from the same-named temp column.
                    // A WMSColumn that repeats an existing key makes Dictionary.Add throw, which
                    // ends the run.
                    foreach (DataRow dr1 in dttemp.Rows)
                    {
                        dic.Add(dr1["WMSColumn"].ToString(), "a." + dr1["WMSColumn"].ToString());
                    }


                    // The update joins on vendor code and tenant, so only vendors already stored
                    // are changed.
                    sql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempVendor a
                            INNER JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.TenantId=b.TenantId
                            WHERE a.TenantId='" + TenantId + "' ";

                    // VenCode and TenantId are added only after the update, so they are never in
                    // its SET list; they act only as join keys there.
                    dic.Add("VenCode", "a.cVenCode");
                    dic.Add("TenantId", "'" + TenantId + "'");

                    // The LEFT JOIN with b.VenCode IS NULL limits the insert to staged vendors not
                    // yet present for this tenant.
                    sql += LANTAVIAHelper.InsertSQL("LANTAVIAVendor", dic) + @"  #TempVendor a
                            LEFT JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.TenantId=b.TenantId
                            WHERE b.VenCode IS NULL and a.TenantId='" + TenantId + @"' 
                            ";
                    // Drops both temp tables at the end of a batch that did not RETURN early.
                    sql += @" DROP TABLE #TempVendor DROP TABLE #tableLANTAVIAVendor";


                    // A single format pass over the whole batch. Any other literal brace in it
                    // would make string.Format throw.
                    sql = string.Format(sql, TenantId, ERPDB, zdsql, ERPID);

                    LANTAVIAHelper.ExecuteDate(connectstring, sql);



                }
            }
            catch (Exception ex)
            {
                // Logs and returns without rethrowing, so the outer catch in Execute(context) does
                // not see this exception.
                log.Error(ex.ToString());
                return;
            }
        }
    }
}
