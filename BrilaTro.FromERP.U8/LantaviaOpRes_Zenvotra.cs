/*
 * Synchronises the operation resources of ERP routings into LantaviaItemOp2Step, one tenant at a
 * time. For each tenant it reads the last stored sync time and queries routings changed since two
 * minutes before that time. The result rows become literal SELECT … union all text that fills
 * #Temp_Opres. One batch then deletes stale resource rows, updates matching ones and inserts new
 * ones, and the stored time is then moved forward. A tenant with no changed routings is skipped
 * and its time is not advanced; any exception ends the whole run and is logged by the Quartz entry
 * point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Quartz;

namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 工序资源
    /// </summary>
    public class LantaviaOpRes_Zenvotra : Quartz.IJob
    {

        /// <summary>
        /// This static lock makes runs started through Execute(context) wait for each other within
        /// the process.
        /// </summary>
        private static object key = new object();
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point; exceptions rethrown by Execute() are logged here.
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
        /// Prepares a value to sit between single quotes in SQL text that later goes through
        /// string.Format. Quotes are doubled for SQL, and braces are doubled so that Format turns
        /// them back into single braces. For example, a'b{c} becomes a''b{{c}}, then a''b{c} after
        /// Format, which SQL reads as a'b{c}. DBNull gives an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// There is no try block for each tenant, so an error for one tenant stops the tenants
        /// after it.
        /// </summary>
        public void Execute()
        {
            try
            {
                string sqlconnectstring = LANTAVIAHelper.GetConnectString();
                string class_name = this.GetType().Namespace;
                DataTable tables = LANTAVIAHelper.GetERPDB(sqlconnectstring);
                foreach (DataRow row in tables.Rows)
                {
                    // Used unformatted as the database prefix {2} in the route query.
                    string erpConnectstring = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = row["TenantId"].ToString();
                    string tenantcode = row["TenantCode"].ToString();
                    string erpId = row["ErpID"].ToString();
                    string jobName = this.GetType().Name + tenantcode;
                    DateTime _time = LANTAVIAHelper.GetTime(sqlconnectstring, class_name, jobName, tenantid);
                    // The window starts two minutes before the stored time, so changes close to
                    // that time are read again; rows read a second time are updated, not inserted
                    // twice.
                    string optime = _time.AddMinutes(-2).ToStringBz();
                    // Selects the resource rows of every routing in organisation {0} that changed
                    // since {1}: the routing itself, one of its operation resources or a resource
                    // they use. ROUTECODE joins item code, routing version and alternate type with
                    // underscores, and Opcode joins operation description and sequence the same
                    // way. mtime is getdate(), the query time on the server, not a modification
                    // time. Left joins can give rows with a null rescode; those are filtered out
                    // later.
                    string sql = @"select DISTINCT   ITEM.Code+'_'+RoutingVersionCode+'_'+cast(AlternateType as nvarchar) AS ROUTECODE,
                                    ITEM.Code ItemCode,
                                    opu9trl.Description+'_'+OPU9.Sequence as  Opcode,
                                    u9Res.code rescode, opRes.Sequence,opRes.Priority,
                                     u9Restrl.Name  resname,getdate() mtime,Convert(decimal(18,6),opRes.TotalResUsage)  TotalResUsage
                                    
                                     from 
                                       {2}.DBO.CBO_Routing u9route  with(nolock) 
                                    LEFT JOIN {2}.DBO.CBO_Routing_Trl u9routetrl  with(nolock) on u9routetrl.ID=u9route.ID  and u9routetrl.sysmlflag='zh-CN'
                                    LEFT JOIN {2}.DBO.CBO_ItemMaster ITEM  with(nolock) ON ITEM.ID=ItemMaster
                                    LEFT JOIN {2}.DBO.CBO_Operation opu9  with(nolock) on opu9.Routing=u9route.ID
                                    LEFT JOIN  {2}.DBO.CBO_Operation_Trl opu9trl  with(nolock) on opu9.ID=opu9trl.ID  and opu9trl.sysmlflag='zh-CN'
                                     LEFT JOIN  {2}.DBO.CBO_OpResource  opRes  with(nolock) ON opRes.Operation=opu9.id
                                     LEFT JOIN  {2}.DBO.CBO_Resource u9Res  with(nolock) on u9Res.ID=opRes.Resource
                                     LEFT JOIN  {2}.DBO.CBO_Resource_Trl u9Restrl  with(nolock) on u9Restrl.ID=u9Res.ID and u9Restrl.sysmlflag='zh-CN'
                                    WHERE u9route.org='{0}'  And (u9route.ModifiedOn>='{1}'  or  
                                    exists( select 1 from {2}.DBO.CBO_Operation opu92  with(nolock) 
                                    left join  {2}.DBO.CBO_OpResource opRes2   with(nolock) on opRes2.Operation=opu92.id
                                    where  opu92.Routing=u9route.ID and  opRes2.ModifiedOn>='{1}' )
                                    or  
                                    exists( select 1 from {2}.DBO.CBO_Operation opu92  with(nolock) 
                                    left join  {2}.DBO.CBO_OpResource opRes2   with(nolock) on opRes2.Operation=opu92.id
                                    inner join {2}.DBO.CBO_Resource u9Res2  with(nolock) on u9Res2.ID=opRes2.Resource
                                    where   opu92.Routing=u9route.ID and  u9Res2.ModifiedOn>='{1}' ) 
                                    ) 
                                  
                                    order by 1,2,3,4
 
                                    ";
                    sql = string.Format(sql, erpId, optime, erpConnectstring);
                    DataTable routeTable = LANTAVIAHelper.ExecuteTable(sqlconnectstring, sql);
                    // Moving on to the next tenant before UpdateTime leaves this tenant's stored
                    // time unchanged.
                    if (routeTable.Rows.Count <= 0)
                    {
                        log.Info("未查询到工艺路线数据,同步结束");
                        continue;
                    }
                    string opsql = @"     ";
                    int count = 0;
                    // Each value passes through SqlText. Opcode is first converted with NPinyin's
                    // GetPinyin and has its spaces removed, so the stored code is the pinyin form
                    // of description plus sequence.
                    List<OpResRow<string, string, string, string, string, string, string, string>> opObj = routeTable.AsEnumerable().Select(a => new OpResRow<string, string, string, string, string,string,string,string>(SqlText(a["ROUTECODE"]), SqlText(a["ItemCode"]), SqlText(NPinyin.Pinyin.GetPinyin(a["Opcode"].ToString()).Replace(" ", "")), SqlText(a["rescode"]), SqlText(a["resname"]), SqlText(a["TotalResUsage"]), SqlText(a["Sequence"]), SqlText(a["Priority"]))).ToList();
                    // Appends one SELECT of string literals per row, with union all after every
                    // row but the last; three rows give SELECT … union all SELECT … union all
                    // SELECT …. The row check above ensures there is at least one row. Every
                    // column is a quoted literal, so #Temp_Opres holds TotalResUsage, Sequence and
                    // Priority as text, and a null rescode becomes ''.
                    opObj.ForEach(b =>
                    {
                        count++;
                        if (count != opObj.Count)
                        {
                            opsql += @" SELECT '" + b.ROUTECODE + "' as ROUTECODE,'" + b.ItemCode + "' as ItemCode,'" + b.Opcode + "' as Opcode,'" + b.rescode + "' as rescode,'" + b.resname + "' as resname,'" + b.TotalResUsage + "' as TotalResUsage,'"+b.Sequence+"' as Sequence ,'"+b.Priority+"' as Priority  union all ";
                        }
                        else
                        {
                            opsql += @" SELECT '" + b.ROUTECODE + "' as ROUTECODE,'" + b.ItemCode + "' as ItemCode,'" + b.Opcode + "' as Opcode,'" + b.rescode + "' as rescode,'" + b.resname + "' as resname,'" + b.TotalResUsage + "' as TotalResUsage,'" + b.Sequence + "' as Sequence ,'" + b.Priority + "' as Priority ";
                        }
                    });
                    opsql = "select * into #Temp_Opres from (" + opsql + ") a";
                    // For each route, item and operation in this batch, deletes the tenant's
                    // stored rows that no temp row matches on resource code and on sequence
                    // (Default2), counting only temp rows with a non-blank resource code. A
                    // resource whose sequence changed is removed here and inserted again below,
                    // because the update does not set Default2.
                    opsql += @"
                                DELETE  b
                                FROM LantaviaItemOp2Step b
                                inner JOIN (select distinct routecode,itemcode,opcode from #Temp_Opres ) a
                                        on a.ROUTECODE=b.routecode and  a.ItemCode=b.ItemCode 
                                and a.Opcode=b.Opcode   
                                LEFT JOIN #Temp_Opres  a2 on a2.ROUTECODE=b.routecode and  a2.ItemCode=b.ItemCode 
                                and a2.Opcode=b.Opcode  and a2.rescode=b.WorkStepCode and a2.Sequence=b.Default2 and   isnull(a2.rescode,'') !='' 
                                WHERE b.TenantId='{0}' and  a2.Opcode is null  ";
                    // Columns written on both update and insert, mapped to expressions over
                    // #Temp_Opres a.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("Default3", "A.Priority");
                    dic.Add("Default1", "A.resname");
                    dic.Add("SumUseQty", "A.TotalResUsage");
                    dic.Add("LastModificationTime", "GETDATE()");
                    dic.Add("LastModifierUserId", "'job'");
                    dic.Add("LastModifierUserName", "'job'");
                    // Updates the tenant's rows that match on route, item, operation and resource
                    // code; temp rows with a blank resource code are skipped.
                    opsql += LANTAVIAHelper.UpdateSQL("b", dic) + @" #Temp_Opres a   INNER JOIN LantaviaItemOp2Step b on a.ROUTECODE=b.routecode and  a.ItemCode=b.ItemCode 
                                and a.Opcode = b.Opcode  and a.rescode = b.WorkStepCode AND b.TenantId = '{0}' 
                                where      isnull(a.rescode,'') !='' ";

                    // Keys added after the update text is built apply only to inserts. The id
                    // columns are written as 0, and the codes identify the row.
                    dic.Add("Default2", "A.Sequence");
                    dic.Add("ItemId", "0");
                    dic.Add("RouteId", "0");
                    dic.Add("OpId", "0");
                    dic.Add("WorkStepId", "0");
                    dic.Add("ItemCode", "A.ItemCode");
                    dic.Add("RouteCode", "A.RouteCode");
                    dic.Add("Opcode", "A.Opcode");
                    dic.Add("WorkStepCode", "a.rescode");
                    dic.Add("WorkStepTime", "0");
                    dic.Add("TenantId", "'" + tenantid + "'");
                    dic.Add("CreationTime", "GETDATE()");
                    dic.Add("CreatorUserId", "'job'");
                    dic.Add("CreatorUserName", "'job'");
                    // Inserts temp rows with a non-blank resource code that have no stored row
                    // with the same route, item, operation and resource code for the tenant.
                    opsql += LANTAVIAHelper.InsertSQL("LantaviaItemOp2Step", dic) + @"    #Temp_Opres a
                            LEFT JOIN LantaviaItemOp2Step b on a.ROUTECODE=b.routecode and  a.ItemCode=b.ItemCode 
                                and a.Opcode = b.Opcode  and a.rescode = b.WorkStepCode and b.TenantId='{0}'
                            WHERE 1=1	and b.OPCODE is null   and isnull(a.rescode,'') !=''
                        ";
                    opsql += @" DROP TABLE #Temp_Opres";
                    // Fills {0} with the tenant id. Braces inside values, doubled by SqlText,
                    // become single braces again here.
                    opsql = string.Format(opsql, tenantid, erpConnectstring, erpId);
                    log.Info("开始同步工序资源");
                    LANTAVIAHelper.ExecuteDateNew(sqlconnectstring, opsql);
                    log.Info("结束同步工序资源");

                    // The newest mtime is the route query's getdate(), so the next run starts two
                    // minutes before this query's server time.
                    DateTime utime = routeTable.AsEnumerable().Max(a => Convert.ToDateTime(a["mtime"]));
                    LANTAVIAHelper.UpdateTime(sqlconnectstring, class_name, jobName, tenantid, utime);

                }
            }
            catch (Exception ex)
            {
                // Rethrown to Execute(context), which logs it; the remaining tenants are not
                // processed in this run.
                throw ex;
            }
        }
    }
}
