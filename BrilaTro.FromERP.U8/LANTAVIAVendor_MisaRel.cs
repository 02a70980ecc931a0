/*
 * Quartz job that, for each work point returned by LANTAVIAHelper.GetERPDB, mirrors ERP suppliers
 * changed since a recorded time into the LANTAVIAVendor table. Execute(context) holds a class-wide
 * lock, logs start and end, and calls Execute(), which builds one T-SQL batch per work point. Each
 * batch stages changed suppliers in #TempVendor and stops if there are none. Otherwise it deletes
 * local vendors of that work point whose code is gone from the ERP, updates matching vendors,
 * inserts new ones and drops the temp tables. string.Format puts in the work point and ERP
 * database name before LANTAVIAHelper.ExecuteDate runs the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using System.Data;
using log4net;
namespace BrilaTro.FromERP.U8
{
    public class LANTAVIAVendor_MisaRel : IJob
    {
        /// <summary>
        /// Static, so all instances share it and runs of Execute are serialized within the process.
        /// </summary>
        static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
                // The exception is logged and not rethrown to Quartz.
                log.Error(ex.ToString());
                
            }
        }
        public void Execute()
        {
            try
            {
                string dbstr = LANTAVIAHelper.GetConnectString();

                string namespaceStr = this.GetType().Namespace;
                DataTable dt = LANTAVIAHelper.GetERPDB(dbstr);
                // There is no try inside this loop: an exception for one work point ends the loop,
                // and the remaining work points wait for the next run.
                foreach (DataRow dr in dt.Rows)
                {
                    string dbname_erp = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string wp = dr["WorkPointCode"].ToString();

                    string dtablename = this.GetType().Name + wp;

                    // The ERPDB setting is a format string taking the work point, e.g. "ERP_{0}"
                    // with wp "01" gives "ERP_01", which later replaces {1}.
                    dbname_erp = string.Format(dbname_erp, wp);
                    // Many columns are constant empty strings and iVenDisRate is 1, so each update
                    // overwrites those local fields with these constants. MTIME carries the ERP
                    // ModifiedOn. When nothing was staged, RETURN ends the batch, so the deletion,
                    // update and insert appended below do not run for this work point.
                    string strSql = @"select 
                                        A40.Code AS cVenCode ,
                                        NEWID() AS ID,
                                        A41.Name AS cVenName ,
                                        A40.ShortName AS cVenAbbName ,
                                        A44.Code AS cVCCode ,
                                        A45.Name AS cVCName ,
                                        '' AS cVenAddress ,
                                        '' AS cVenRegCode ,
                                        '' AS cVenBank  ,
                                        '' AS cVenAccount ,
                                        '' AS dVenDevDate ,
                                        '' AS cVenLPerson ,
                                        '' AS cVenPhone ,
                                        '' AS cVenEmail ,
                                        '' AS cVenPerson ,
                                        '' AS cVenHand ,
                                        1 AS iVenDisRate ,
                                        '' AS iVenCreLine ,
                                        '' AS iVenCreDate ,
                                        '' AS cVenPayCond ,
                                        '' AS cPayName ,
                                        A47.Name AS cVenExch_name ,
                                        '' AS Free1 ,
                                        A40.ModifiedOn AS MTIME
                                        ,A42.Code as WorkPoint
                                        INTO #TempVendor
                                        from {1}.dbo.CBO_Supplier A40 
                                        LEFT JOIN {1}.dbo.CBO_Supplier_Trl A41 ON ( A40.ID = A41.ID AND A41.SysMLFlag = 'zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Organization] AS A42 ON ( A40.[Org] = A42.[ID] )
                                        LEFT JOIN {1}.dbo.[Base_Organization_Trl] AS A43 ON ( A42.[ID] = A43.[ID] AND A43.SysMLFlag = 'zh-CN')  
                                        LEFT JOIN {1}.dbo.[CBO_SupplierCategory] AS A44 ON (A44.[ID] = A40.[Category])
                                        LEFT JOIN {1}.dbo.[CBO_SupplierCategory_Trl] AS A45 ON (A45.[ID] = A44.[ID] AND A45.SysMLFlag = 'zh-CN')
                                        LEFT JOIN {1}.dbo.[Base_Currency] AS A46 ON (A46.[ID] = A40.[CheckCurrency] )
                                        LEFT JOIN {1}.dbo.[Base_Currency_Trl] AS A47 ON (A47.[ID] = A46.[ID] AND A47.SysMLFlag = 'zh-CN')
                                        where A40.ModifiedOn>=@LastTime AND A42.Code='{0}'
                                        ORDER BY A40.Code

                                        IF NOT EXISTS(SELECT * FROM #TempVendor)
                                        RETURN";
                    // Time receives the namespace, the class-plus-work-point key and the temp
                    // table name, and its return value replaces the batch text.
                    strSql = LANTAVIAHelper.Time(namespaceStr, dtablename,wp, strSql, "#TempVendor");

                    // Removes vendors of this work point whose code matches no CBO_Supplier code,
                    // joined on Code alone across all organizations. Unlike the user job, no
                    // account is exempt.
                    strSql += @"--删除数据
                               -- DELETE LANTAVIAVendor WHERE VenCode NOT IN (SELECT cVenCode FROM {1}.dbo.Vendor)

SELECT  a.VenCode INTO #tableLANTAVIAVendor
FROM LANTAVIAVendor a With(NoLock)
LEFT JOIN {1}.dbo.[CBO_Supplier] b With(NoLock) ON a.VenCode=b.Code
		WHERE a.WorkPoint='{0}' and b.Code IS NULL  

	DELETE LANTAVIAVendor 
	WHERE WorkPoint='{0}' and  VenCode IN ( SELECT VenCode from #tableLANTAVIAVendor)

                                ";

                    Dictionary<string, string> head = new Dictionary<string, string>();
                    head.Add("VenName", "a.cVenName");
                    head.Add("VenAbbName", "a.cVenAbbName");
                    head.Add("VCCode", "a.cVCCode");
                    head.Add("VCName", "a.cVCName");
                    head.Add("VenAddress", "a.cVenAddress");
                    head.Add("VenRegCode", "a.cVenRegCode");
                    head.Add("VenBank", "a.cVenBank");
                    head.Add("VenAccount", "a.cVenAccount");
                    head.Add("VenDevDate", "a.dVenDevDate");
                    head.Add("VenLPerson", "a.cVenLPerson");
                    head.Add("VenPhone", "a.cVenPhone");
                    head.Add("VenEmail", "a.cVenEmail");
                    head.Add("VenPerson", "a.cVenPerson");
                    head.Add("VenHand", "a.cVenHand");
                    head.Add("VenDisRate", "a.iVenDisRate");
                    head.Add("VenCreLine", "a.iVenCreLine");
                    head.Add("VenCreDate", "a.iVenCreDate");
                    head.Add("VenPayCond", "a.cVenPayCond");
                    head.Add("PayName", "a.cPayName");
                    head.Add("VenExch_name", "a.cVenExch_name");
                    // Both audit columns are set to the literal 'job' on every update and on every
                    // insert.
                    head.Add("MUSER", "'job'");
                    head.Add("MUSERName", "'job'");
                    head.Add("MTIME", "a.MTIME");
                    // The update runs before the insert, so vendors inserted below are not updated
                    // again; rows match on vendor code and work point.
                    strSql += LANTAVIAHelper.UpdateSQL("b", head) + @" #TempVendor a
                            INNER JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.WorkPoint=b.WorkPoint
                            WHERE a.WorkPoint='" + wp + "' ";
                    // The same dictionary is reused, so the insert writes every updated column
                    // plus these keys; these Adds must stay after the UpdateSQL call.
                    head.Add("ID", "a.ID");
                    head.Add("VenCode", "a.cVenCode");
                    head.Add("WorkPoint", "'"+wp+"'");
                    // Inserts only staged suppliers with no local vendor of the same code and work
                    // point.
                    strSql += LANTAVIAHelper.InsertSQL("LANTAVIAVendor", head) + @"  #TempVendor a
                            LEFT JOIN LANTAVIAVendor b ON a.cVenCode=b.VenCode and a.WorkPoint=b.WorkPoint
                            WHERE b.VenCode IS NULL and a.WorkPoint='" + wp+@"' 
                            ";

                    strSql += " DROP TABLE #TempVendor DROP TABLE #tableLANTAVIAVendor";
                    // {0} becomes the work point code and {1} the ERP database name, including in
                    // the deletion text appended above.
                    strSql = string.Format(strSql, wp, dbname_erp);
                    LANTAVIAHelper.ExecuteDate(dbstr, strSql);
                }
            }

            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
