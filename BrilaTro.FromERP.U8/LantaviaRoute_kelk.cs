/*
 * Quartz job that, for each row returned by LANTAVIAHelper.GetERPDB, builds one long T-SQL batch
 * and runs it to bring product routes and their operations from the database named by the PLMDB
 * setting into tenant-scoped tables. The batch first fills temp tables with changed routes, route
 * operation lines and make flows changed today. It then upserts operations (icsop), routes
 * (icsroute), route-operation and item-route-operation links, item-route links and standard work
 * hours, and finally drops the temp tables. Most upserts follow one pattern: an UPDATE joined on
 * existing keys, then an INSERT of rows that a LEFT JOIN finds missing. Each tenant's batch is
 * built and executed on its own.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;
namespace BrilaTro.FromERP.U8
{
    public class LantaviaRoute_kelk : IJob
    {
        /// <summary>
        /// Static lock object shared by every instance, so overlapping firings of this job in one
        /// process run one after another.
        /// </summary>
        static Object key = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Quartz entry point: runs the whole sync under the lock and logs start and end markers.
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
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the call returns normally to Quartz.
                log.Error(e.ToString());
            }

        }
        /// <summary>
        /// Builds and executes one SQL batch per row of the ERP list; each row supplies TenantId,
        /// TenantCode and ErpID.
        /// </summary>
        public void Execute()
        {
            try
            {
                string conStr = LANTAVIAHelper.GetConnectString();
                // The namespace string is used as a function code and is passed to
                // LANTAVIAHelper.Time together with FunctionName.
                string FunctionCode = this.GetType().Namespace;
                DataTable dt1 = LANTAVIAHelper.GetERPDB(conStr);
                foreach (DataRow dr1 in dt1.Rows)
                {
                    try
                    {
                    // This value is substituted into every {1}.DBO prefix, so it names the
                    // database whose PRODUCTVERSION, ProductTechnicSeries, ProductTechnic and
                    // ProductMakeFlow tables are read.
                    string PlmDB = LANTAVIAHelper.GetConfigString()["PLMDB"];
                    // Single quotes are doubled because TenantId is pasted inside quoted SQL
                    // literals, e.g. O'X becomes O''X.
                    string TenantId = dr1["TenantId"].ToString().Replace("'", "''");
                    string TenantCode = dr1["TenantCode"].ToString();
                    string ErpID = dr1["ErpID"].ToString();
                    string FunctionName = this.GetType().Name + TenantCode;
                    // Temp tables are dropped first so a leftover table on the same connection
                    // does not make SELECT INTO fail. @LastTime is not declared in this text.
                    // Operation codes are the make-flow number plus a two-digit count within route
                    // and make flow, e.g. make flow P10 used twice in one route gives P10_01 and
                    // P10_02. RouteCode in both #TempRoute and #TempRouDetail is item number + '_'
                    // + PTS_NO, so the two tables join on it.
                    string sql =
                        @"
                      if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRoute')) 
                     DROP TABLE #TempRoute
if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRoute_TT')) 
                     DROP TABLE #TempRoute_TT 
                        if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRouDetail'))
                          DROP TABLE #TempRouDetail 
                          if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempOPDetail'))
                          drop table #TempOPDetail              



--产品工艺路线
SELECT 
A.PV_PRODUCTNO 料号,A.PV_PRODUCTNAME 品名, A.PV_PRODUCTNO+'_'+B.PTS_NO RouteCode,B.PTS_NAME RouteName,B.PTS_ISDEFAULT,B.PTS_CREATOR ,
B.PTS_CREATETIME 创建时间,
B.PTS_UPDATEUSER,B.PTS_UPDATETIME 更新时间 ,isnull(B.PTS_UPDATETIME,B.PTS_CREATETIME) MTIME,B.PTS_NO
INTO #TempRoute_TT
FROM {1}.DBO.PRODUCTVERSION A WITH(NOLOCK)
LEFT JOIN {1}.DBO.ProductTechnicSeries B WITH(NOLOCK) 
ON B.PTS_PRODUCTID=A.PV_PRODUCTID AND B.PTS_VERSIONID=A.PV_VERSIONID 
WHERE   A.PV_PRODUCTID>0 AND ISNULL(B.PTS_AUTOID,0)>0
and isnull(B.PTS_UPDATETIME,B.PTS_CREATETIME)>=@LastTime
 
select a.* into #TempRoute from  #TempRoute_TT a
inner join   ICSINVENTORY II with (nolock) on II.ITEMCODE=a.料号 and II.TenantId='" +
                            TenantId + @"'

 --工艺路线明细
 select 料号+'_'+kk.RouteCode RouteCode,  料号,
 kk.工序名称,kk .PMF_DEPARTMENT,kk.工序备注 ,
kk.PT_Sortid 工序排序序号, 
  kk.标准工时,kk.等待时间,
   kk.工序编码Top+'_'+ RIGHT('00'+CAST( kk.OPNum  AS nvarchar(50)),2)  工序编码,kk.工序创建时间,kk.工序修改时间
into #TempRouDetail
  from (
 SELECT a.PTS_NO RouteCode, PP.PV_PRODUCTNO 料号,
 n.PMF_MAKEFLOWNO  工序编码Top 
,n.PMF_MAKEFLOWNAME 工序名称,n.PMF_DEPARTMENT,n.PMF_REMARK 工序备注 ,n.PMF_CREATETIME 工序创建时间,n.PMF_UPDATETIME 工序修改时间,
m.PT_Sortid,
ROW_NUMBER() OVER (partition by a.PTS_NO,n.PMF_MAKEFLOWNO ORDER BY  m.PT_Sortid,M.PT_ID,N.PMF_MAKEFLOWID
   ) AS OPNum 
  , isnull(M.PT_WORKTIME2,0) 标准工时,isnull(M.PT_WAITTIME ,0) 等待时间
FROM  {1}.DBO.ProductTechnicSeries A WITH(NOLOCK)

left join {1}.DBO.ProductTechnic M WITH(NOLOCK) on  m.PT_SERIESNO=a.PTS_NO
LEFT JOIN {1}.DBO.PRODUCTVERSION PP WITH(NOLOCK)  ON PP.PV_PRODUCTID=A.PTS_PRODUCTID
LEFT JOIN  {1}.DBO.ProductMakeFlow N WITH(NOLOCK) ON PMF_MAKEFLOWID=PT_MAKEFLOWID 
WHERE A.PTS_ISMODEL=0
and a.PTS_NO in (select PTS_NO from  #TempRoute)
) kk
order by RouteCode,kk.PT_Sortid, 工序编码Top,OPNum


select n.PMF_MAKEFLOWNO  工序编码Top 
,n.PMF_MAKEFLOWNAME 工序名称, n.PMF_REMARK 工序备注,n.PMF_CREATETIME 工序创建时间,n.PMF_UPDATETIME 工序修改时间
into #TempOPDetail
from  {1}.DBO.ProductMakeFlow N WITH(NOLOCK)
where isnull(n.PMF_UPDATETIME,n.PMF_CREATETIME)>=CAST(CAST(GETDATE() as date) as varchar(10)) + ' 00:00:00'



  
                                         ";
                    // The text so far contains only {1} placeholders, which receive PlmDB; ErpID
                    // fills {0}.
                    sql = string.Format(sql, ErpID, PlmDB);

                    // The string returned by Time replaces the batch. It receives the function
                    // identifiers, the tenant and the name of the #TempRoute table.
                    sql = LANTAVIAHelper.Time(FunctionCode, FunctionName, TenantId, sql, "#TempRoute");

                    //更新工序名称
                    Dictionary<string, string> columns1 = new Dictionary<string, string>
                    {
                        { "OPName","a.工序名称"},
                     { "OPDesc","a.工序备注"},
                        { "LastModificationTime","a.工序修改时间"},
                                    { "LastModifierUserId","'job'"},
                    { "LastModifierUserName","'job'"}
                    };
                    // The dictionary keys are target columns on alias b and the values are SQL
                    // expressions; the appended text supplies the source and join. The LIKE plus
                    // length test matches codes made from a make-flow number changed today, e.g.
                    // P10 reaches P10_01 and P10_07.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns1) +
                        @"  #TempOPDetail a
                            INNER JOIN icsop b ON b.opcode like a.工序编码Top+'[_][0-9][0-9]' and len( b.opcode)=len(a.工序编码Top)+3
                   WHERE b.TenantId='{0}'    ";

                    //更新工序名称
                    Dictionary<string, string> columns13 = new Dictionary<string, string>
                    {
                        { "OPName","a.工序名称"},
                     { "OPDesc","a.工序备注"},
                        { "LastModificationTime","a.工序修改时间"},
                                    { "LastModifierUserId","'job'"},
                    { "LastModifierUserName","'job'"}
                    };
                    // Second pass over the same columns, but it matches exact derived codes from
                    // the route detail, so only operations used by the changed routes are
                    // refreshed.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns13) +

                        @" ( select distinct 工序编码,工序名称,工序备注,工序创建时间,工序修改时间 from  #TempRouDetail ) a
                            INNER JOIN icsop b ON a.工序编码=b.opcode   
                   WHERE b.TenantId='{0}'    ";

                    // Keys are added only after UpdateSQL has consumed the dictionary, so the
                    // UPDATE never rewrites code, creation or tenant columns. Dictionary.Add
                    // throws on a duplicate key, so new keys must differ from the update keys.
                    columns13.Add("OPCode", "a.工序编码");
                    columns13.Add("OPSeq", "'0'");
                    columns13.Add("SegCode", "'080501'");
                    columns13.Add("OPCollection", "'AUTO'");
                    columns13.Add("OPControl", "'10000010'");
                    columns13.Add("ISMaterial", "'N'");
                    columns13.Add("ISMerge", "'N'");
                    columns13.Add("OPLevel", "'A'");

                    columns13.Add("CreationTime", "a.工序创建时间");
                    columns13.Add("CreatorUserId", "'job'");
                    columns13.Add("CreatorUserName", "'job'");
                    columns13.Add("TenantId", "'" + TenantId + "'");

                    // Inserts each distinct derived operation code that has no icsop row for this
                    // tenant yet.
                    sql = sql + LANTAVIAHelper.InsertSQL("icsop", columns13) +
                        @"   ( select distinct 工序编码,工序名称,工序备注,工序创建时间,工序修改时间 from  #TempRouDetail ) a
                            LEFT JOIN icsop b on a.工序编码=b.opcode    and b.TenantId='{0}'
                           WHERE 1=1	 and b.opcode is null    ";

                    //更新工艺路线名称
                    Dictionary<string, string> columns2 = new Dictionary<string, string>
                    {
                        { "RouteName","a.RouteName"},
                                    { "LastModificationTime","a.更新时间"},
                                    { "LastModifierUserId","'job'"},
                    { "LastModifierUserName","'job'"}
                    };
                    // Refreshes names of routes that already exist for the tenant; new routes are
                    // inserted below.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns2) +
                        @" ( select distinct RouteCode,RouteName,更新时间  from  #TempRoute ) a
                            INNER JOIN icsroute b ON a.RouteCode=b.RouteCode   
                   WHERE b.TenantId='{0}'    ";

                    // The same dictionary turns into the insert column list after the update has
                    // been generated.
                    columns2.Add("RouteCode", "a.RouteCode");
                    columns2.Add("RouteType", "'Normal'");
                    columns2.Add("Enabled", "'Y'");

                    // A new route becomes effective from midnight of the day the job runs.
                    columns2.Add("EffDate", "CAST(CAST(GETDATE() as date) as varchar(10)) + ' 00:00:00'");
                    columns2.Add("IvlDate", "'2099-01-01'");

                    columns2.Add("CreationTime", "a.创建时间");
                    columns2.Add("CreatorUserId", "'job'");
                    columns2.Add("CreatorUserName", "'job'");
                    columns2.Add("TenantId", "'" + TenantId + "'");

                    sql = sql + LANTAVIAHelper.InsertSQL("icsroute", columns2) +
                        @"   ( select distinct RouteCode,RouteName ,创建时间,更新时间 from  #TempRoute ) a
                            LEFT JOIN icsroute b on a.RouteCode=b.RouteCode    and b.TenantId='{0}'
                           WHERE 1=1	 and b.RouteCode is null    ";




                    // Removes route-operation links only for routes present in the detail, and
                    // only those whose op code no longer appears in that route's detail rows.
                    // Routes outside this run are left untouched.
                    sql = sql + @" 
                        delete b from  LantaviaRoute2Op  b
                        where exists(select 1 from #TempRouDetail a where  a.RouteCode=b.RouteCode   )
                        and not exists(select 1 from #TempRouDetail a where  a.RouteCode=b.RouteCode and a.工序编码=b.opcode)
                        and  b.TenantId='{0}'  

                        ";



                    // Fills {0} with TenantId in the fragments appended since the previous Format;
                    // earlier text has already had its placeholders replaced.
                    sql = string.Format(sql, TenantId, PlmDB, ErpID);

                    //更新工艺路线工序排序序号 LantaviaRoute2Op
                    Dictionary<string, string> columns3 = new Dictionary<string, string>
                    {
                        { "opseq","a.工序排序序号"},
                     { "OpControlSeq","a.工序排序序号"}
                    };
                    // The sequence and control sequence both come from PT_Sortid of the PLM route
                    // step.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns3) +
                        @" #TempRouDetail a 
                            INNER JOIN LantaviaRoute2Op b ON a.RouteCode=b.RouteCode and a.工序编码=b.opcode 
                   WHERE b.TenantId='{0}'    ";

                    // Route and operation ids are looked up by code. The icsop and icsroute
                    // inserts come earlier in the same batch, so new codes already have ids when
                    // this insert runs.
                    columns3.Add("routeid", "rr.id");
                    columns3.Add("RouteCode", "a.RouteCode");
                    columns3.Add("OpId", "op.id");
                    columns3.Add("opcode", "a.工序编码");

                    columns3.Add("IsMaterial", "'N'");
                    columns3.Add("IsMerge", "'N'");

                    columns3.Add("OpLevel", "'A'");
                    columns3.Add("OPControl", "'10000000'");
                    columns3.Add("ParallelOp", "'N'");

                    columns3.Add("CreationTime", "getdate()");
                    columns3.Add("CreatorUserId", "'job'");
                    columns3.Add("CreatorUserName", "'job'");
                    columns3.Add("TenantId", "'" + TenantId + "'");

                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaRoute2Op", columns3) +
                        @"   #TempRouDetail a
                            left join icsop op on op.opcode=a.工序编码 and op.TenantId='{0}'
                            left join icsroute rr on rr.routecode=a.RouteCode and rr.TenantId='{0}'
                            LEFT JOIN LantaviaRoute2Op b on a.RouteCode=b.RouteCode  AND A.工序编码=B.OPCODE   and b.TenantId='{0}'
                           WHERE 1=1	 and b.OPCODE is null    ";


                    // Item-to-route links are only inserted and never updated; existing pairs of
                    // route code and item code are skipped.
                    Dictionary<string, string> columns4 = new Dictionary<string, string>
                    {
                        { "ItemCode","a.料号"},
                     { "RouteCode","a.RouteCode"}
                    };
                    columns4.Add("RouteId", "rr.id");
                    columns4.Add("ItemId", "ii.id");

                    columns4.Add("IsRef", "'Y'");

                    columns4.Add("CreationTime", "a.创建时间");
                    columns4.Add("CreatorUserId", "'job'");
                    columns4.Add("CreatorUserName", "'job'");
                    columns4.Add("TenantId", "'" + TenantId + "'");

                    // ICSINVENTORY is joined to supply the item id for each new link.
                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaItem2Route", columns4) +
                        @"  #TempRoute a 
                               left join icsroute rr on rr.routecode=a.RouteCode and rr.TenantId='{0}'
                             left join ICSINVENTORY II with (nolock) on II.ITEMCODE=a.料号 and II.TenantId='{0}'
                            LEFT JOIN LantaviaItem2Route b on a.RouteCode=b.RouteCode and a.料号=b.ItemCode    and b.TenantId='{0}'
                           WHERE 1=1	 and b.RouteCode is null    ";


                    // Same stale-link cleanup as for routes, but scoped to the item and route pair
                    // through #TempRoute.
                    sql = sql + @" 
                        delete b from  LantaviaItemRoute2Op  b
                        where exists(select 1 from #TempRouDetail a inner join #TempRoute rr on a.routecode=rr.routecode
                        where  a.RouteCode=b.RouteCode and  rr.料号=b.itemcode  )
                        and not exists(select 1 from #TempRouDetail a inner join #TempRoute rr on a.routecode=rr.routecode 
                        where  a.RouteCode=b.RouteCode and  rr.料号=b.itemcode and a.工序编码=b.opcode)
                        and  b.TenantId='{0}'  

                        ";


                    // Replaces the {0} placeholders in the cleanup and insert fragments added
                    // since the last Format.
                    sql = string.Format(sql, TenantId, PlmDB, ErpID);

                    //更新产品物料工艺路线工序排序序号
                    Dictionary<string, string> columns5 = new Dictionary<string, string>
                    {
                         { "opseq","a.工序排序序号"},
                     { "OpControlSeq","a.工序排序序号"}
                    };
                    // Sequences on item-level operation links are refreshed from the detail,
                    // matched on route, op code and item.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns5) +
                        @" #TempRouDetail a 
                            inner join #TempRoute rr on a.routecode=rr.routecode  
                            INNER JOIN LantaviaItemRoute2Op b ON a.RouteCode=b.RouteCode  and a.工序编码=b.opcode  and  rr.料号=b.itemcode
                   WHERE b.TenantId='{0}'    ";


                    // Alias a2 is the #TempRoute row joined in the insert text below; it supplies
                    // item number and route creation time.
                    columns5.Add("itemid", "ii.id");
                    columns5.Add("ItemCode", "a2.料号");
                    columns5.Add("routeid", "rr.id");
                    columns5.Add("RouteCode", "a.RouteCode");
                    columns5.Add("OpId", "op.id");
                    columns5.Add("opcode", "a.工序编码");

                    columns5.Add("OpLevel", "'A'");
                    columns5.Add("OPControl", "'10000000'");
                    columns5.Add("ParallelOp", "'N'");
                    columns5.Add("IdMergeRule", "'0'");

                    columns5.Add("CreationTime", "a2.创建时间");
                    columns5.Add("CreatorUserId", "'job'");
                    columns5.Add("CreatorUserName", "'job'");
                    columns5.Add("TenantId", "'" + TenantId + "'");

                    // Inserts each item, route and operation combination that has no link row yet,
                    // with ids resolved by code.
                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaItemRoute2Op", columns5) +
                        @"   #TempRouDetail a
                                inner join #TempRoute a2 on a.routecode=a2.routecode  
                            left join icsinventory ii with (nolock) on ii.itemcode=a2.料号 and ii.TenantId='{0}'
                            left join icsop op on op.opcode=a.工序编码 and op.TenantId='{0}'
                            left join icsroute rr on rr.routecode=a.RouteCode and rr.TenantId='{0}'
                            LEFT JOIN LantaviaItemRoute2Op b on a.RouteCode=b.RouteCode and a2.料号=b.ItemCode and b.opcode=a.工序编码  and b.TenantId='{0}'
                           WHERE 1=1	 and b.opcode is null    ";


                    //更新标准工时
                    Dictionary<string, string> columns6 = new Dictionary<string, string>
                    {
                        { "STIME","a.标准工时"},
                     { "RTime","a.等待时间"}
                    };
                    // Standard hours are matched on item and op code only, not on route.
                    sql = sql + LANTAVIAHelper.UpdateSQL("b", columns6) +
                        @" #TempRouDetail a 
                            inner join #TempRoute rr on a.routecode=rr.routecode  
                            INNER JOIN LantaviaStandardWhours b ON    a.工序编码=b.opcode  and  rr.料号=b.itemcode
                   WHERE b.TenantId='{0}'    ";


                    // New standard-hour rows get fixed equipment type and model codes and an
                    // effective date of today's midnight.
                    columns6.Add("EQPTypeCode", "'DeviceTypeA'");
                    columns6.Add("EQPModelCode", "'A-001'");
                    columns6.Add("ItemCode", "a2.料号");
                    columns6.Add("opcode", "a.工序编码");

                    columns6.Add("Status", "'New'");
                    columns6.Add("IsRef", "'Y'");

                    columns6.Add("EffectDate", "CAST(CAST(GETDATE() as date) as varchar(10)) + ' 00:00:00'");
                    columns6.Add("ExpriyDate", "'2999-01-01'");

                    columns6.Add("CreationTime", "GETDATE()");
                    columns6.Add("CreatorUserId", "'job'");
                    columns6.Add("CreatorUserName", "'job'");
                    columns6.Add("TenantId", "'" + TenantId + "'");

                    // Inserts an hours row for each item and op code pair that has none for the
                    // tenant.
                    sql = sql + LANTAVIAHelper.InsertSQL("LantaviaStandardWhours", columns6) +
                        @"   #TempRouDetail a
                                inner join #TempRoute a2 on a.routecode=a2.routecode   
                            LEFT JOIN LantaviaStandardWhours b on   a2.料号=b.ItemCode and b.opcode=a.工序编码  and b.TenantId='{0}'
                           WHERE 1=1	 and b.opcode is null    ";




                    // Drops the temp tables at the end of the batch so they do not remain on the
                    // connection.
                    sql = sql + @"if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRoute_TT')) 
                     DROP TABLE #TempRoute_TT 
            if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRoute')) 
                     DROP TABLE #TempRoute 
                        if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempRouDetail'))
                          DROP TABLE #TempRouDetail 
                          if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#TempOPDetail'))
                          drop table #TempOPDetail ";


                    // Final Format fills the placeholders in the remaining fragments; the whole
                    // text is now one complete batch.
                    sql = string.Format(sql, TenantId, PlmDB, ErpID);

                    // The whole tenant batch is sent in a single call.
                    LANTAVIAHelper.ExecuteDate(conStr, sql);
                    }
                    catch (Exception e)
                    {
                        // A failure for one tenant is logged and the loop moves on to the next
                        // tenant.
                        log.Error(e.ToString());
                    }

                }
            }
            catch (Exception e)
            {
                // Catches failures outside the loop, such as reading the connection string or the
                // ERP list.
                log.Error(e.ToString());
            }
        }
    }
}
