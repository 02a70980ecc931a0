/*
 * Copies standard operations from the ERP database into the local LantaviaOp table, as a Quartz
 * job serialised by a static lock, for every tenant that GetERPDB returns. For each tenant, the
 * batch selects the operations of organisation ErpID changed since @LastTime into #TempLantaviaOp.
 * It then deletes local operations whose code no longer exists in that organisation, updates
 * matching codes and inserts new ones. The text is formatted twice, and {0} means different values
 * in the two passes.
 */
using BrilaTro.FromERP.Model;
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaTro.FromERP.U8
{
    public class LantaviaOp : IJob
    {
        //执行状态锁
        private static Object key = new Object();
        //日志
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //执行
        public void Execute(IJobExecutionContext context)
        {
            try
            {
                // The static lock keeps overlapping triggers of this class from running the sync
                // at the same time.
                lock (key)
                {
                    log.Info("开始……………………………………………………………………");
                    this.Execute();
                    log.Info("结束……………………………………………………………………");
                }
            }
            catch (Exception err)
            {
                log.Error(err.ToString());
            }
        }
        /// <summary>
        /// The try covers the whole tenant loop, so an exception for one tenant is logged and the
        /// later tenants are skipped.
        /// </summary>
        public void Execute()
        {
            try
            {

                string strConn = LANTAVIAHelper.GetConnectString(); //本库连接串
                string ActName = this.GetType().Namespace;
                DataTable erpdt = LANTAVIAHelper.GetERPDB(strConn);
                foreach (DataRow erpItem in erpdt.Rows)
                {
                    string strConn1 = LANTAVIAHelper.GetConfigString()["ERPDB"]; //U9库链接
                    string TenantId = erpItem["TenantId"].ToString();//租户ID
                    string TenantCode = erpItem["TenantCode"].ToString();
                    string ERPDB = erpItem["ErpID"].ToString();
                    // This local key hides the static lock field. It is the class name plus the
                    // tenant code and goes only to LANTAVIAHelper.Time.
                    string key = this.GetType().Name + TenantCode;
                    strConn1 = string.Format(strConn1, TenantId);
                    string sql = @"                      
SELECT a.Code as OpCode
,b.Name as OpName
,a.Effective_IsEffective
,a.Effective_DisableDate
,a.Effective_EffectiveDate
,isnull(a.ModifiedOn,a.CreatedOn) as Mtime
 ,I.id as Org
into #TempLantaviaOp
from {1}.dbo.CBO_StdOperation A with(nolock)
LEFT JOIN  {1}.dbo.CBO_StdOperation_Trl b with(nolock) ON a.ID = b.ID AND b.SysMLFlag = 'zh-CN'
left join {1}.dbo.[Base_Organization] AS I with(nolock)  ON ( A.[Org] = I.[ID] )
where 1=1
 and A.ModifiedOn>=@LastTime AND I.id={0}
 ORDER BY A.Code

                                   IF NOT EXISTS(SELECT * FROM #TempLantaviaOp)
RETURN";
                    // First pass: {0} is the organisation ErpID and {1} the ERP database prefix,
                    // so org 1001 gives I.id=1001, unquoted. Text appended after this line is
                    // formatted later, where {0} is the TenantId and {2} the organisation. A
                    // fragment moved across this line therefore changes meaning.
                    sql = string.Format(sql, ERPDB, strConn1);
                    //获取时间
                    sql = LANTAVIAHelper.Time(ActName, key, TenantId, sql, "#TempLantaviaOp");
                    // Collects this tenant's operations whose OpCode has no CBO_StdOperation of
                    // that code in organisation {2}, then deletes them. This runs only when
                    // #TempLantaviaOp has rows, because the RETURN ends the batch otherwise.
                    sql = sql + @"--删除数据
                               -- DELETE ICSINVENTORY WHERE ItemCode NOT IN (SELECT cInvCode FROM {1}.dbo.[CBO_ItemMaster])
                            SELECT a.OpCode INTO #tableLantaviaOp
                                FROM LantaviaOp a With(NoLock)
                                LEFT JOIN {1}.dbo.[CBO_StdOperation] b With(NoLock) ON a.OpCode=b.Code AND b.Org={2}
	                            WHERE b.code is null 
								and a.TenantId='{0}'

                                DELETE LantaviaOp 
                                WHERE TenantId='{0}' and  OpCode IN ( SELECT OpCode from #tableLantaviaOp) ";

                    //往[工序表更新数据]
                    Dictionary<String, String> dic = new Dictionary<string, string>();
                    // Both the update and the insert set the code, the name (repeated as OpDesc),
                    // the modification time and fixed defaults such as OPSEQ 1 and OPLevel 'A'.
                    // The update matches existing rows on OpCode within this tenant.
                    dic.Add("OpCode", "a.OpCode");
                    dic.Add("OpName", "a.OpName");
                    dic.Add("OpDesc", "a.OpName");
                    dic.Add("OPSEQ", "1");
                    dic.Add("OPCOLLECTION", "'MANUAl'");
                    dic.Add("OPCONTROL", "'100000000'");
                    dic.Add("ISMaterial", "'N'");
                    dic.Add("ISMerge", "'N'");
                    dic.Add("OPLevel", "'A'");
                    dic.Add("STIME", "0.00");
                    dic.Add("RTIME", "0.00");
                    dic.Add("LastModifierUserId", "'job'");
                    dic.Add("LastModifierUserName", "'job'");
                    dic.Add("LastModificationTime", "a.Mtime");
                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", dic) + @" #TempLantaviaOp a
                            INNER JOIN LantaviaOp b With(NoLock) ON a.OpCode=b.OpCode  
                            WHERE b.TenantId='" + TenantId + @"' and  a.Org={2}";

                    //往工序表插入数据
                    dic.Add("CreationTime", "a.MTime");
                    // Creation fields and TenantId were added after the update text was built, so
                    // only new rows get them. The insert takes codes with no LantaviaOp row for
                    // this tenant.
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    dic.Add("TenantId", "'" + TenantId + "'");
                    //拼接执行语句
                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaOp", dic) + @"  #TempLantaviaOp a
                            LEFT JOIN LantaviaOp b With(NoLock) ON a.OpCode=b.OpCode and b.TenantId='{0}'
                            WHERE 1=1	and b.OpCode is null 
	and  a.Org={2}
	 ";

                    sql += " DROP TABLE #TempLantaviaOp  DROP TABLE #tableLantaviaOp";
                    // Second pass: {0} is the TenantId, {1} the ERP database prefix and {2} the
                    // organisation ErpID.
                    sql = string.Format(sql, TenantId, strConn1, ERPDB);
                    // The batch runs on the local connection. A failure reaches the outer catch
                    // and ends the loop.
                    LANTAVIAHelper.ExecuteDate(strConn, sql);

                }
            }
            catch (Exception err)
            {
                log.Error(err.ToString());
            }

        }
    }
}
