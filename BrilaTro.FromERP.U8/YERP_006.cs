/*
 * Quartz job that, each time it fires, reads the previous calendar month's general-ledger detail
 * through the GL_Ledger stored procedure on two database connections, turns the results into one
 * SOAP envelope and posts it to a remote endpoint with a client certificate. The scheduler entry
 * point serializes runs behind a static lock and hands off to the parameterless Execute. That
 * method checks the assembly's config file and runs four T-SQL batches, a pair on the default
 * connection and a pair on the connection named SysConnectionString_gz. It then adds each pair's
 * summed SMPL_CST onto that pair's monthly rows. Exceptions are caught and logged, so a run does
 * not throw back to the scheduler.
 */
using System;
using System.IO;
using Quartz;
using System.Reflection;
using log4net;
using System.Data;
using System.Data.Odbc;
using System.Configuration;
using log4net.Config;
using System.Text;
using System.Collections.Generic;
using System.Net;
using BrilaTro.FromERP.U8;

namespace BrilaTro.FromERP.U8
{
  public class YERP_006 : IJob
  {
    /// <summary>
    /// Static lock object shared by every instance of the job in the process, so two firings that
    /// overlap wait for each other instead of running their batches and posts at the same time.
    /// </summary>
    private static object key = new object();

    /// <summary>
    /// Logger named after the declaring type, resolved once through reflection; every message of
    /// both Execute methods goes through it.
    /// </summary>
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Scheduler entry point: takes the lock, logs start and end markers around the run and logs
    /// any exception instead of rethrowing it. The context argument is not read.
    /// </summary>
    public void Execute(IJobExecutionContext context)
    {
      try
      {
        // Execute() below contains no await, so its whole body runs synchronously on this thread
        // and finishes before the lock is released; adding an await there would let the rest of
        // the run continue outside the lock.
        lock (key)
        {
          log.Info("开始……………………………………………………………………");
          Execute();
          log.Info("结束……………………………………………………………………");
        }
      }
      catch (Exception ex)
      {
        // Reached only for errors outside Execute(), which catches its own; the full exception
        // text, stack included, goes to the error log.
        log.Error(ex.ToString());
      }
    }


    /// <summary>
    /// Does one complete run: check configuration, query both connections, build the envelope, post
    /// it. It returns early, sending nothing, when the second connection string is missing, and it
    /// skips sending when neither monthly query returned rows. Any exception ends the run at the
    /// point where it occurs and is logged by the catch at the bottom.
    /// </summary>
    public async void Execute()
    {
      try
      {

        #region 获取当前程序集所在目录及其配置文件信息
        // The returned Configuration is discarded; the call matters because it throws when the
        // assembly's .config file is absent or unreadable, which stops the run before any query is
        // sent.
        GetConfig();
        #endregion

        DateTime dtNow = DateTime.Now;
        // Year of the month before now; it fills the {2} placeholder that restricts the
        // account-code table to that year. In January this is the previous year, matching the
        // December period computed below.
        string date = dtNow.AddMonths(-1).ToString("yyyy");
        #region MYSQL配置信息
        // Connection string for the default connection; the first two batches run on it.
        string mysqlConn = LANTAVIAHelper.GetConnectString();
        #endregion

        #region YERP_004_000查询
        // All four parts come from the same dtNow shifted back one month, so year and month always
        // describe the same period, even across a year boundary.
        string tQ001_022_startMonth = dtNow.AddMonths(-1).ToString("yyyy");
        string tQ001_020_startMonth = dtNow.AddMonths(-1).ToString("yyyy");
        string tQ002_022_startMonth = dtNow.AddMonths(-1).ToString("MM");
        string tQ002_020_startMonth = dtNow.AddMonths(-1).ToString("MM");

        // Begin and end period are the same yyyyMM string, so GL_Ledger covers exactly one month;
        // for a run in January of year Y both become (Y-1)12.
        string tQ001_022 = tQ001_022_startMonth + tQ002_022_startMonth;
        string tQ001_020 = tQ001_020_startMonth + tQ002_020_startMonth;

        // T-SQL batch sent as one command. GL_Ledger fills tempdb..zyywsrmxz for account 6601 over
        // the period, and those rows are copied to #test. For each voucher (SPTDOC) and day, the
        // debit, credit and tmpme sums overwrite every row of that group. All rows except the one
        // with the lowest autoid per group are then deleted, leaving one summed row per
        // voucher-day. The batch runs inside a transaction that is rolled back at the end, so
        // changes made inside it are undone and only the final SELECT's rows come back.
        string strSql = @"
                 begin transaction

                exec GL_Ledger @tblname=N'zyywsrmxz',@KmCode=N'6601',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

                select autoid,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,cDCode ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,tmpme tmpme
                into #test from tempdb..zyywsrmxz a

                select  YYYY,SPTDOC,MM,DD,sum(DBTO_AMT) DBTO_AMT,sum(CRDTO_AMT) CRDTO_AMT,sum(isnull(tmpme,0)) tmpme
                into #test2
                from #test a 
                where SPTDOC is not null and DD IS NOT NULL
                group by SPTDOC,YYYY,MM,DD
                order by SPTDOC

                update a set DBTO_AMT=b.DBTO_AMT,a.CRDTO_AMT=b.CRDTO_AMT,a.tmpme=b.tmpme from  #test a 
                left join #test2 b on a.SPTDOC=b.SPTDOC and a.MM=b.MM and a.DD=b.DD
                where a.sptdoc is not null

                select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

                select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc+CAST(MM AS VARCHAR(255))+CAST(DD AS VARCHAR(255)) order by autoid) as group_idx from #test3)s where s.group_idx>1

                delete a  from #test a
                left join #test4 b on a.autoid=b.autoid
                where b.autoid is not null

                select *,(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) =0 then  '平' else (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) >0 then  '贷' else '借' end) end) INVT,
                (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid)<0 then -(Select Sum(-tmpme) from #test where autoid<=a.autoid) else (Select Sum(-tmpme) from #test where autoid<=a.autoid) end) BLNC into #test5 from #test a

                select cCode SBJ_CD,ccode_name SBJ_NM,imonth,iday,csign_no SPTDOC,sum(md) DBTO_AMT
                into #test6
                from tempdb..zyywsrmxz a 
                where csign_no is not null
                group by ccode_name,csign_no,cCode,imonth,iday
                order by csign_no,imonth,iday

                select DISTINCT sptdoc,imonth,iday into #test7 from #test6
                select *,ROW_NUMBER() over (order by sptdoc,imonth,iday) rownumber into #test8 from #test7


                declare @k int   
                set @k=1
                while @k<=(select COUNT(*) from #test7)
                begin
                	declare @i int   
                set @i=0
                while @i<1
                begin

                insert into #test6 (SBJ_CD,SBJ_NM,imonth,iday,SPTDOC,DBTO_AMT)
                    select  a.ccode,a.ccode_name,(select imonth from  #test8 where rownumber=@k),(select iday from  #test8 where rownumber=@k),(select SPTDOC from  #test8 where rownumber=@k),0
                from code a left join #test6 b on b.SPTDOC=(select SPTDOC from  #test8 where rownumber=@k) and imonth=(select imonth from  #test8 where rownumber=@k) and iday=(select iday from  #test8 where rownumber=@k) and SBJ_NM=ccode_name
                where  a.iYear={2} and ( bclose=0 and  ( ccode like N'6601%' or  ccode_name like N'6601%' or ccode_engl like N'6601%' or  chelp like N'6601%' )) and ccode <>'6601'  and b.SPTDOC is null
                    set @i=@i +1 
                end


                    set @k=@k +1 
                end


                SELECT 
                    SPTDOC,imonth,iday,
                	SUM(CASE WHEN SBJ_CD = '660101' THEN DBTO_AMT ELSE 0 END) WH_CST,
                	SUM(CASE WHEN SBJ_CD = '660102' THEN DBTO_AMT ELSE 0 END) TRNSF_CST,
                	SUM(CASE WHEN SBJ_CD = '660103' THEN DBTO_AMT ELSE 0 END) XBT_CST,
                	SUM(CASE WHEN SBJ_CD = '660104' THEN DBTO_AMT ELSE 0 END) NLD_CST,
                	SUM(CASE WHEN SBJ_CD = '660105' THEN DBTO_AMT ELSE 0 END) SMPL_CST,
                	SUM(CASE WHEN SBJ_CD = '660106' THEN DBTO_AMT ELSE 0 END) TRNSF_AGNC_CST,
                	SUM(CASE WHEN SBJ_CD = '660107' THEN DBTO_AMT ELSE 0 END) ADTV,
                    SUM(CASE WHEN SBJ_CD = '660108' THEN DBTO_AMT ELSE 0 END) NCLSN_CST,
                    SUM(CASE WHEN SBJ_CD = '660109' THEN DBTO_AMT ELSE 0 END) SVC_CST
                    into #test9
                FROM 
                    #test6
                GROUP BY 
                    SPTDOC,imonth,iday


                	select YYYY,MM,DD,A.SPTDOC as SPTDOC_NO,SMR,DBTO_AMT DBTO,CRDTO_AMT CRDTO,INVT,BLNC,WH_CST,TRNSF_CST,XBT_CST,NLD_CST,SMPL_CST,TRNSF_AGNC_CST,ADTV,NCLSN_CST,SVC_CST
                     from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday
                     where SMPL_CST > 0

                rollback transaction
                ";
        // Fills {0} and {1} with the one-month period and {2} with the year. The text goes through
        // string.Format, so a literal brace added to this SQL must be written doubled, otherwise
        // Format throws and the catch ends the run.
        strSql = string.Format(strSql, tQ001_022, tQ001_020, date);
        // The SQL is logged after substitution, so each run's exact period and year can be read
        // back from the log.
        log.Info("YERP_006_004查询 sql:" + strSql);
        // Rows come from the batch's last SELECT. BLNC is the running sum of -tmpme over all rows
        // with autoid up to the current one, taken as an absolute value, and INVT is '平' when that
        // sum is zero, '贷' when positive and '借' when negative. For example, tmpme 100 then -30
        // gives sums -100 and -70, so both rows get '借', with BLNC 100 and then 70. Subject codes
        // 660101..660109 are pivoted into columns, and only rows with SMPL_CST > 0 are kept; later
        // code reads only SMPL_CST.
        DataTable dt004 = LANTAVIAHelper.ExecuteTable(mysqlConn, strSql);
        log.Info("YERP_006_004查询 sql结果数量" + dt004.Rows.Count.ToString()) ;
        #endregion

        #region YERP_006_000查询
        // Built from the same parts as tQ001_022 and tQ001_020, so all four batches query the same
        // single month.
        string tQ001_022_gz = tQ001_022_startMonth + tQ002_022_startMonth;
        string tQ001_020_gz = tQ001_020_startMonth + tQ002_020_startMonth;
        // Second batch on the default connection, built the same way for account 6602 into
        // tempdb..glfymxz. The filler loop walks each distinct voucher-day in #test8 by row number
        // @k, and its inner loop body runs exactly once per @k. Each pass inserts a zero-amount
        // #test6 row for every six-character sub-code matching 6602 with bclose=0, excluding 6602
        // itself, that has no row yet for that voucher-day. The final SELECT returns only rows
        // whose SMR is '本月合计', ordered by month.
        string strSql_006 = @"begin transaction

exec GL_Ledger @tblname=N'glfymxz',@KmCode=N'6602',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

select autoid,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,cDCode ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,tmpme tmpme
into #test from tempdb..glfymxz a

select  SPTDOC,MM,DD,sum(DBTO_AMT) DBTO_AMT,sum(CRDTO_AMT) CRDTO_AMT,sum(isnull(tmpme,0)) tmpme
into #test2
from #test a 
where SPTDOC is not null and DD IS NOT NULL
group by SPTDOC,MM,DD
order by SPTDOC

update a set DBTO_AMT=b.DBTO_AMT,a.CRDTO_AMT=b.CRDTO_AMT,a.tmpme=b.tmpme from  #test a 
left join #test2 b on a.SPTDOC=b.SPTDOC and a.MM=b.MM and a.DD=b.DD
where a.sptdoc is not null

select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc+CAST(MM AS VARCHAR(255))+CAST(DD AS VARCHAR(255)) order by autoid) as group_idx from #test3)s where s.group_idx>1

delete a  from #test a
left join #test4 b on a.autoid=b.autoid
where b.autoid is not null

select *,(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) =0 then  '平' else (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) >0 then  '贷' else '借' end) end) INVT,
(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid)<0 then -(Select Sum(-tmpme) from #test where autoid<=a.autoid) else (Select Sum(-tmpme) from #test where autoid<=a.autoid) end) BLNC into #test5 from #test a

select cCode SBJ_CD,ccode_name SBJ_NM,imonth,iday,csign_no SPTDOC,sum(md) DBTO_AMT
into #test6
from tempdb..glfymxz a 
where csign_no is not null
group by ccode_name,csign_no,cCode,imonth,iday
order by csign_no,imonth,iday




select DISTINCT sptdoc,imonth,iday into #test7 from #test6
select *,ROW_NUMBER() over (order by sptdoc,imonth,iday) rownumber into #test8 from #test7


declare @k int   
set @k=1
while @k<=(select COUNT(*) from #test7)
begin
	declare @i int   
set @i=0
while @i<1
begin

insert into #test6 (SBJ_CD,SBJ_NM,imonth,iday,SPTDOC,DBTO_AMT)
    select  a.ccode,a.ccode_name,(select imonth from  #test8 where rownumber=@k),(select iday from  #test8 where rownumber=@k),(select SPTDOC from  #test8 where rownumber=@k),0
from code a left join #test6 b on b.SPTDOC=(select SPTDOC from  #test8 where rownumber=@k) and imonth=(select imonth from  #test8 where rownumber=@k) and iday=(select iday from  #test8 where rownumber=@k) and SBJ_NM=ccode_name
where  a.iYear={2} and ( bclose=0 and  ( ccode like N'6602%' or  ccode_name like N'6602%' or ccode_engl like N'6602%' or  chelp like N'6602%' )) and ccode <>'6602'  and len(ccode)=6
and b.SPTDOC is null
    set @i=@i +1 
end


    set @k=@k +1 
end


SELECT 
    SPTDOC,imonth,iday,
SUM(CASE WHEN SBJ_CD = '660201' THEN DBTO_AMT ELSE 0 END) OFC_OPRT_CST,
SUM(CASE WHEN SBJ_CD = '660202' THEN DBTO_AMT ELSE 0 END) BZTRP_CST,
SUM(CASE WHEN SBJ_CD = '660203' THEN DBTO_AMT ELSE 0 END) TRSF_CST,
SUM(CASE WHEN SBJ_CD = '660204' THEN DBTO_AMT ELSE 0 END) BNFT_CST,
SUM(CASE WHEN SBJ_CD = '660205' THEN DBTO_AMT ELSE 0 END) NTTN_CST,
SUM(CASE WHEN SBJ_CD = '660206' THEN DBTO_AMT ELSE 0 END) SCLISRC,
SUM(CASE WHEN SBJ_CD = '660207' THEN DBTO_AMT ELSE 0 END) DDTN,
SUM(CASE WHEN SBJ_CD = '660208' THEN DBTO_AMT ELSE 0 END) NTRR_CST,
SUM(CASE WHEN SBJ_CD = '660209' THEN DBTO_AMT ELSE 0 END) VEHS_OPRT_CST,
SUM(CASE WHEN SBJ_CD = '660210' THEN DBTO_AMT ELSE 0 END) SVC_CST,
SUM(CASE WHEN SBJ_CD = '660211' THEN DBTO_AMT ELSE 0 END) VEHS_RNTL_CST,
SUM(CASE WHEN SBJ_CD = '660212' THEN DBTO_AMT ELSE 0 END) OFC_RNTL_CST,
SUM(CASE WHEN SBJ_CD = '660213' THEN DBTO_AMT ELSE 0 END) PRPT_MGMT_CST,
SUM(CASE WHEN SBJ_CD = '660214' THEN DBTO_AMT ELSE 0 END) WTNELCT_CST,
SUM(CASE WHEN SBJ_CD = '660215' THEN DBTO_AMT ELSE 0 END) NWK_CST,
SUM(CASE WHEN SBJ_CD = '660216' THEN DBTO_AMT ELSE 0 END) TELE_CST,
SUM(CASE WHEN SBJ_CD = '660217' THEN DBTO_AMT ELSE 0 END) MEET_CST,
SUM(CASE WHEN SBJ_CD = '660218' THEN DBTO_AMT ELSE 0 END) PCL_CST,
SUM(CASE WHEN SBJ_CD = '660219' THEN DBTO_AMT ELSE 0 END) PNCST,
SUM(CASE WHEN SBJ_CD = '660220' THEN DBTO_AMT ELSE 0 END) CUN_CST,
SUM(CASE WHEN SBJ_CD = '660221' THEN DBTO_AMT ELSE 0 END) DPRCT_CST,
SUM(CASE WHEN SBJ_CD = '660222' THEN DBTO_AMT ELSE 0 END) EDU_CST,
SUM(CASE WHEN SBJ_CD = '660223' THEN DBTO_AMT ELSE 0 END) RPR_CST,
SUM(CASE WHEN SBJ_CD = '660224' THEN DBTO_AMT ELSE 0 END) LBPRTT_CST,
SUM(CASE WHEN SBJ_CD = '660225' THEN DBTO_AMT ELSE 0 END) BZ_PRMT_CST,
SUM(CASE WHEN SBJ_CD = '660226' THEN DBTO_AMT ELSE 0 END) TEST_CST,
SUM(CASE WHEN SBJ_CD = '660227' THEN DBTO_AMT ELSE 0 END) BK_CST,
SUM(CASE WHEN SBJ_CD = '660228' THEN DBTO_AMT ELSE 0 END) RCRT_CST,
SUM(CASE WHEN SBJ_CD = '660229' THEN DBTO_AMT ELSE 0 END) XBT_CST,
SUM(CASE WHEN SBJ_CD = '660230' THEN DBTO_AMT ELSE 0 END) RSNB_LOS

    into #test9
FROM 
    #test6
GROUP BY 
    SPTDOC,imonth,iday


--	,A.SPTDOC as SPTDOC_NO,CRDTO_AMT CRDTO,INVT as DBTO_CRDTO_DVSN,BLNC,OFC_OPRT_CST,BZTRP_CST,TRSF_CST,BNFT_CST,NTTN_CST,SCLISRC,DDTN,NTRR_CST,VEHS_OPRT_CST,SVC_CST,VEHS_RNTL_CST,
--OFC_RNTL_CST,PRPT_MGMT_CST,WTNELCT_CST,NWK_CST,TELE_CST,MEET_CST,PCL_CST,PNCST,CUN_CST,DPRCT_CST,EDU_CST,RPR_CST,LBPRTT_CST,BZ_PRMT_CST,TEST_CST,BK_CST,RCRT_CST,XBT_CST,RSNB_LOS
	--select YYYY as Created_Year,MM as Created_Month,YYYY,MM,SMR,DBTO_AMT DBTO
	--from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday 
	--where SMR ='本月合计'
	--order by MM

--if exists(select 1 from tempdb..sysobjects with(nolock) where name='tmpuf_63Code' and xtype='u')
--drop table tempdb..tmpuf_63Code
--select bbank,bcash,bCashItem,bcDefine1,bcDefine10,bcDefine11,bcDefine12,bcDefine13,bcDefine14,bcDefine15
--,bcDefine16,bcDefine2,bcDefine3,bcDefine4,bcDefine5,bcDefine6,bcDefine7,bcDefine8,bcDefine9,bclose,bcus
--,bd_c,bdept,be,bend,bexchange,bGCJS,bitem,bparacc,bpardiff,bperson,bproperty,br,bReport,bsup,bused
--,cass_item,cbook_type,cbook_type_engl,cclass,cclass_engl,cclassany,cclassany_engl,ccode,ccode_engl
--,ccode_name,cexch_name,cgather,chelp,cmeasure,cother,cUserDefineType,dbegin,dend,dModifyDate
--,igrade,iotherused,itrans,iViewItem,iyear 
--into tempdb..tmpuf_63Code from code with(nolock) where 1=1 and iyear={2}

-- exec GL_Ledger @tblname=N'tmpuf_63',@KmCode=N'6801',@beginPeriod={3},@endPeriod={4},@bVouch=0,@bequal=0,@sum=0,@bMJ=0,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0
 
 select A.SPTDOC as SPTDOC_NO,YYYY as Created_Year,MM as Created_Month,YYYY,MM,SMR,DBTO_AMT DBTO -- + ISNULL(c.tmpme,0)
	from #test5 a 
	left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday 
	--left join tempdb..tmpuf_63 c on a.YYYY = c.iyear and a.MM = c.imonth and c.cdcode = '应交税费(2221)'
	where SMR ='本月合计'
	order by MM

rollback transaction
";
        // Five arguments fill {0}..{4}; {3} and {4} occur only inside lines starting with -- in
        // the SQL, so they change comment text only.
        strSql_006 = string.Format(strSql_006, tQ001_022, tQ001_020, date, tQ001_022, tQ001_020);
        log.Info("YERP_006 sql:" + strSql_006);
        // dt holds the monthly rows of the default connection; each becomes one MGMT_CST element
        // with SMR 100 further down.
        DataTable dt = LANTAVIAHelper.ExecuteTable(mysqlConn, strSql_006);
        log.Info("sql结果数量" + dt.Rows.Count.ToString()) ;

        // Connection string for the second pair of batches, read by name from configuration. When
        // it is missing or empty the method returns here, so even the rows already read from the
        // default connection are not sent.
        string mysqlConn_rz = LANTAVIAHelper.GetConfigString("SysConnectionString_gz");
        if (string.IsNullOrEmpty(mysqlConn_rz))
        {
          log.Info("YERP_006_gz conStr未找到。");
          return;
        }
        #endregion

        #region YERP_004_000查询
        // Same steps as the first batch, but for account 5601 with pivot columns 560101..560109
        // and run on the second connection; rows come back only where SMPL_CST > 0, and later only
        // that column is summed.
        string strSql_gz = @"
                 begin transaction

                exec GL_Ledger @tblname=N'zyywsrmxz',@KmCode=N'5601',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

                select autoid,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,cDCode ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,tmpme tmpme
                into #test from tempdb..zyywsrmxz a

                select  YYYY,SPTDOC,MM,DD,sum(DBTO_AMT) DBTO_AMT,sum(CRDTO_AMT) CRDTO_AMT,sum(isnull(tmpme,0)) tmpme
                into #test2
                from #test a 
                where SPTDOC is not null and DD IS NOT NULL
                group by SPTDOC,YYYY,MM,DD
                order by SPTDOC

                update a set DBTO_AMT=b.DBTO_AMT,a.CRDTO_AMT=b.CRDTO_AMT,a.tmpme=b.tmpme from  #test a 
                left join #test2 b on a.SPTDOC=b.SPTDOC and a.MM=b.MM and a.DD=b.DD
                where a.sptdoc is not null

                select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

                select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc+CAST(MM AS VARCHAR(255))+CAST(DD AS VARCHAR(255)) order by autoid) as group_idx from #test3)s where s.group_idx>1

                delete a  from #test a
                left join #test4 b on a.autoid=b.autoid
                where b.autoid is not null

                select *,(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) =0 then  '平' else (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) >0 then  '贷' else '借' end) end) INVT,
                (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid)<0 then -(Select Sum(-tmpme) from #test where autoid<=a.autoid) else (Select Sum(-tmpme) from #test where autoid<=a.autoid) end) BLNC into #test5 from #test a

                select cCode SBJ_CD,ccode_name SBJ_NM,imonth,iday,csign_no SPTDOC,sum(md) DBTO_AMT
                into #test6
                from tempdb..zyywsrmxz a 
                where csign_no is not null
                group by ccode_name,csign_no,cCode,imonth,iday
                order by csign_no,imonth,iday

                select DISTINCT sptdoc,imonth,iday into #test7 from #test6
                select *,ROW_NUMBER() over (order by sptdoc,imonth,iday) rownumber into #test8 from #test7


                declare @k int   
                set @k=1
                while @k<=(select COUNT(*) from #test7)
                begin
                	declare @i int   
                set @i=0
                while @i<1
                begin

                insert into #test6 (SBJ_CD,SBJ_NM,imonth,iday,SPTDOC,DBTO_AMT)
                    select  a.ccode,a.ccode_name,(select imonth from  #test8 where rownumber=@k),(select iday from  #test8 where rownumber=@k),(select SPTDOC from  #test8 where rownumber=@k),0
                from code a left join #test6 b on b.SPTDOC=(select SPTDOC from  #test8 where rownumber=@k) and imonth=(select imonth from  #test8 where rownumber=@k) and iday=(select iday from  #test8 where rownumber=@k) and SBJ_NM=ccode_name
                where  a.iYear={2} and ( bclose=0 and  ( ccode like N'5601%' or  ccode_name like N'5601%' or ccode_engl like N'5601%' or  chelp like N'5601%' )) and ccode <>'5601'  and b.SPTDOC is null
                    set @i=@i +1 
                end


                    set @k=@k +1 
                end


                SELECT 
                    SPTDOC,imonth,iday,
                	SUM(CASE WHEN SBJ_CD = '560101' THEN DBTO_AMT ELSE 0 END) WH_CST,
                	SUM(CASE WHEN SBJ_CD = '560102' THEN DBTO_AMT ELSE 0 END) TRNSF_CST,
                	SUM(CASE WHEN SBJ_CD = '560103' THEN DBTO_AMT ELSE 0 END) XBT_CST,
                	SUM(CASE WHEN SBJ_CD = '560104' THEN DBTO_AMT ELSE 0 END) NLD_CST,
                	SUM(CASE WHEN SBJ_CD = '560105' THEN DBTO_AMT ELSE 0 END) SMPL_CST,
                	SUM(CASE WHEN SBJ_CD = '560106' THEN DBTO_AMT ELSE 0 END) TRNSF_AGNC_CST,
                	SUM(CASE WHEN SBJ_CD = '560107' THEN DBTO_AMT ELSE 0 END) ADTV,
                    SUM(CASE WHEN SBJ_CD = '560108' THEN DBTO_AMT ELSE 0 END) NCLSN_CST,
                    SUM(CASE WHEN SBJ_CD = '560109' THEN DBTO_AMT ELSE 0 END) SVC_CST
                    into #test9
                FROM 
                    #test6
                GROUP BY 
                    SPTDOC,imonth,iday


                	select YYYY,MM,DD,A.SPTDOC as SPTDOC_NO,SMR,DBTO_AMT DBTO,CRDTO_AMT CRDTO,INVT,BLNC,WH_CST,TRNSF_CST,XBT_CST,NLD_CST,SMPL_CST,TRNSF_AGNC_CST,ADTV,NCLSN_CST,SVC_CST from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday
                     where SMPL_CST > 0

                rollback transaction
                ";
        // Uses the _gz period strings, which equal those of the first pair, with the same year in
        // {2}.
        strSql_gz = string.Format(strSql_gz, tQ001_022_gz, tQ001_020_gz, date);
        log.Info("YERP_006_004查询 sql:" + strSql_gz);
        // Runs on mysqlConn_rz, not mysqlConn; each pair of batches must use its own connection
        // for its totals to stay matched to its rows below.
        DataTable dt004_gz = LANTAVIAHelper.ExecuteTable(mysqlConn_rz, strSql_gz);
        log.Info("YERP_006_004查询 sql结果数量" + dt004_gz.Rows.Count.ToString()) ;
        #endregion

        #region YERP_006_000查询
        // Same steps as strSql_006, but for account 5602 with pivot columns 560201..560230 and run
        // on the second connection. It returns the '本月合计' rows whose DBTO is later combined with
        // the SMPL_CST total of dt004_gz and sent with SMR 200.
        string String_jtyfjbk = @"begin transaction

exec GL_Ledger @tblname=N'glfymxz',@KmCode=N'5602',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

select autoid,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,cDCode ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,tmpme tmpme
into #test from tempdb..glfymxz a

select  SPTDOC,MM,DD,sum(DBTO_AMT) DBTO_AMT,sum(CRDTO_AMT) CRDTO_AMT,sum(isnull(tmpme,0)) tmpme
into #test2
from #test a 
where SPTDOC is not null and DD IS NOT NULL
group by SPTDOC,MM,DD
order by SPTDOC

update a set DBTO_AMT=b.DBTO_AMT,a.CRDTO_AMT=b.CRDTO_AMT,a.tmpme=b.tmpme from  #test a 
left join #test2 b on a.SPTDOC=b.SPTDOC and a.MM=b.MM and a.DD=b.DD
where a.sptdoc is not null

select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc+CAST(MM AS VARCHAR(255))+CAST(DD AS VARCHAR(255)) order by autoid) as group_idx from #test3)s where s.group_idx>1

delete a  from #test a
left join #test4 b on a.autoid=b.autoid
where b.autoid is not null

select *,(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) =0 then  '平' else (case when (Select Sum(-tmpme) from #test where autoid<=a.autoid) >0 then  '贷' else '借' end) end) INVT,
(case when (Select Sum(-tmpme) from #test where autoid<=a.autoid)<0 then -(Select Sum(-tmpme) from #test where autoid<=a.autoid) else (Select Sum(-tmpme) from #test where autoid<=a.autoid) end) BLNC into #test5 from #test a

select cCode SBJ_CD,ccode_name SBJ_NM,imonth,iday,csign_no SPTDOC,sum(md) DBTO_AMT
into #test6
from tempdb..glfymxz a 
where csign_no is not null
group by ccode_name,csign_no,cCode,imonth,iday
order by csign_no,imonth,iday




select DISTINCT sptdoc,imonth,iday into #test7 from #test6
select *,ROW_NUMBER() over (order by sptdoc,imonth,iday) rownumber into #test8 from #test7


declare @k int   
set @k=1
while @k<=(select COUNT(*) from #test7)
begin
	declare @i int   
set @i=0
while @i<1
begin

insert into #test6 (SBJ_CD,SBJ_NM,imonth,iday,SPTDOC,DBTO_AMT)
    select  a.ccode,a.ccode_name,(select imonth from  #test8 where rownumber=@k),(select iday from  #test8 where rownumber=@k),(select SPTDOC from  #test8 where rownumber=@k),0
from code a left join #test6 b on b.SPTDOC=(select SPTDOC from  #test8 where rownumber=@k) and imonth=(select imonth from  #test8 where rownumber=@k) and iday=(select iday from  #test8 where rownumber=@k) and SBJ_NM=ccode_name
where  a.iYear={2} and ( bclose=0 and  ( ccode like N'5602%' or  ccode_name like N'5602%' or ccode_engl like N'5602%' or  chelp like N'5602%' )) and ccode <>'5602'  and len(ccode)=6
and b.SPTDOC is null
    set @i=@i +1 
end


    set @k=@k +1 
end


SELECT 
    SPTDOC,imonth,iday,
SUM(CASE WHEN SBJ_CD = '560201' THEN DBTO_AMT ELSE 0 END) OFC_OPRT_CST,
SUM(CASE WHEN SBJ_CD = '560202' THEN DBTO_AMT ELSE 0 END) BZTRP_CST,
SUM(CASE WHEN SBJ_CD = '560203' THEN DBTO_AMT ELSE 0 END) TRSF_CST,
SUM(CASE WHEN SBJ_CD = '560204' THEN DBTO_AMT ELSE 0 END) BNFT_CST,
SUM(CASE WHEN SBJ_CD = '560205' THEN DBTO_AMT ELSE 0 END) NTTN_CST,
SUM(CASE WHEN SBJ_CD = '560206' THEN DBTO_AMT ELSE 0 END) SCLISRC,
SUM(CASE WHEN SBJ_CD = '560207' THEN DBTO_AMT ELSE 0 END) DDTN,
SUM(CASE WHEN SBJ_CD = '560208' THEN DBTO_AMT ELSE 0 END) NTRR_CST,
SUM(CASE WHEN SBJ_CD = '560209' THEN DBTO_AMT ELSE 0 END) VEHS_OPRT_CST,
SUM(CASE WHEN SBJ_CD = '560210' THEN DBTO_AMT ELSE 0 END) SVC_CST,
SUM(CASE WHEN SBJ_CD = '560211' THEN DBTO_AMT ELSE 0 END) VEHS_RNTL_CST,
SUM(CASE WHEN SBJ_CD = '560212' THEN DBTO_AMT ELSE 0 END) OFC_RNTL_CST,
SUM(CASE WHEN SBJ_CD = '560213' THEN DBTO_AMT ELSE 0 END) PRPT_MGMT_CST,
SUM(CASE WHEN SBJ_CD = '560214' THEN DBTO_AMT ELSE 0 END) WTNELCT_CST,
SUM(CASE WHEN SBJ_CD = '560215' THEN DBTO_AMT ELSE 0 END) NWK_CST,
SUM(CASE WHEN SBJ_CD = '560216' THEN DBTO_AMT ELSE 0 END) TELE_CST,
SUM(CASE WHEN SBJ_CD = '560217' THEN DBTO_AMT ELSE 0 END) MEET_CST,
SUM(CASE WHEN SBJ_CD = '560218' THEN DBTO_AMT ELSE 0 END) PCL_CST,
SUM(CASE WHEN SBJ_CD = '560219' THEN DBTO_AMT ELSE 0 END) PNCST,
SUM(CASE WHEN SBJ_CD = '560220' THEN DBTO_AMT ELSE 0 END) CUN_CST,
SUM(CASE WHEN SBJ_CD = '560221' THEN DBTO_AMT ELSE 0 END) DPRCT_CST,
SUM(CASE WHEN SBJ_CD = '560222' THEN DBTO_AMT ELSE 0 END) EDU_CST,
SUM(CASE WHEN SBJ_CD = '560223' THEN DBTO_AMT ELSE 0 END) RPR_CST,
SUM(CASE WHEN SBJ_CD = '560224' THEN DBTO_AMT ELSE 0 END) LBPRTT_CST,
SUM(CASE WHEN SBJ_CD = '560225' THEN DBTO_AMT ELSE 0 END) BZ_PRMT_CST,
SUM(CASE WHEN SBJ_CD = '560226' THEN DBTO_AMT ELSE 0 END) TEST_CST,
SUM(CASE WHEN SBJ_CD = '560227' THEN DBTO_AMT ELSE 0 END) BK_CST,
SUM(CASE WHEN SBJ_CD = '560228' THEN DBTO_AMT ELSE 0 END) RCRT_CST,
SUM(CASE WHEN SBJ_CD = '560229' THEN DBTO_AMT ELSE 0 END) XBT_CST,
SUM(CASE WHEN SBJ_CD = '560230' THEN DBTO_AMT ELSE 0 END) RSNB_LOS

    into #test9
FROM 
    #test6
GROUP BY 
    SPTDOC,imonth,iday

	

--	,A.SPTDOC as SPTDOC_NO,CRDTO_AMT CRDTO,INVT as DBTO_CRDTO_DVSN,BLNC,OFC_OPRT_CST,BZTRP_CST,TRSF_CST,BNFT_CST,NTTN_CST,SCLISRC,DDTN,NTRR_CST,VEHS_OPRT_CST,SVC_CST,VEHS_RNTL_CST,
--OFC_RNTL_CST,PRPT_MGMT_CST,WTNELCT_CST,NWK_CST,TELE_CST,MEET_CST,PCL_CST,PNCST,CUN_CST,DPRCT_CST,EDU_CST,RPR_CST,LBPRTT_CST,BZ_PRMT_CST,TEST_CST,BK_CST,RCRT_CST,XBT_CST,RSNB_LOS
	--select YYYY as Created_Year,MM as Created_Month,YYYY,MM,SMR,DBTO_AMT DBTO
	--from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday 
	--where SMR ='本月合计'
	--order by MM

--if exists(select 1 from tempdb..sysobjects with(nolock) where name='tmpuf_63Code' and xtype='u')
--drop table tempdb..tmpuf_63Code
--select bbank,bcash,bCashItem,bcDefine1,bcDefine10,bcDefine11,bcDefine12,bcDefine13,bcDefine14,bcDefine15
--,bcDefine16,bcDefine2,bcDefine3,bcDefine4,bcDefine5,bcDefine6,bcDefine7,bcDefine8,bcDefine9,bclose,bcus
--,bd_c,bdept,be,bend,bexchange,bGCJS,bitem,bparacc,bpardiff,bperson,bproperty,br,bReport,bsup,bused
--,cass_item,cbook_type,cbook_type_engl,cclass,cclass_engl,cclassany,cclassany_engl,ccode,ccode_engl
--,ccode_name,cexch_name,cgather,chelp,cmeasure,cother,cUserDefineType,dbegin,dend,dModifyDate
--,igrade,iotherused,itrans,iViewItem,iyear 
--into tempdb..tmpuf_63Code from code with(nolock) where 1=1 and iyear={2}

-- exec GL_Ledger @tblname=N'tmpuf_63',@KmCode=N'5801',@beginPeriod={3},@endPeriod={4},@bVouch=0,@bequal=0,@sum=0,@bMJ=0,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0
 
 select A.SPTDOC as SPTDOC_NO,YYYY as Created_Year,MM as Created_Month,YYYY,MM,SMR,DBTO_AMT DBTO -- + ISNULL(c.tmpme,0)
	from #test5 a 
	left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday 
	--left join tempdb..tmpuf_63 c on a.YYYY = c.iyear and a.MM = c.imonth and c.cdcode = '应交税费(2221)'
	where SMR ='本月合计'
	order by MM

rollback transaction
";
        // As with strSql_006, {3} and {4} land only in SQL comment lines.
        String_jtyfjbk = String.Format(String_jtyfjbk, tQ001_022_gz, tQ001_020_gz, date, tQ001_022_gz, tQ001_020_gz);
        log.Info("YERP_006_gz sql:" + String_jtyfjbk);
        DataTable dataTable_jtyfjbk = LANTAVIAHelper.ExecuteTable(mysqlConn_rz,  String_jtyfjbk);
        log.Info("YERP_006_gz sql结果数量" + dataTable_jtyfjbk.Rows.Count.ToString()) ;

        #endregion

        
        // Counts of MGMT_CST elements appended from each connection's rows; their sum is logged
        // once both loops are done.
        int r_sh_dataRows = 0;
        int r_jtyfjbk_dataRows = 0;

        

        // A request is built and sent only when at least one of the two monthly queries returned
        // rows; rows in dt004 or dt004_gz alone never trigger a send.
        if (dt.Rows.Count + dataTable_jtyfjbk.Rows.Count > 0)
        {


          List<TempDatas> datarows = new List<TempDatas>();

          #region 构建发送数据XML
          // The envelope is built as plain text in this order: Envelope, empty Header, Body, then
          // YERP_006_OA1_MT holding every MGMT_CST child; the closing tags appended after both
          // loops must mirror these four opening ones.
          StringBuilder xmlRequest = new StringBuilder();

          xmlRequest.Append("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:yerp=\"http://sap-ns.example/YERP_006_MATN_COST\">");
          xmlRequest.Append("<soapenv:Header/>");
          xmlRequest.Append("<soapenv:Body>");
          xmlRequest.Append("<yerp:YERP_006_OA1_MT>");

          // Rows from the default connection; this block is skipped when that query returned
          // nothing, even if the second one has rows.
          if (dt.Rows.Count > 0)
          {
            // Total of SMPL_CST over every dt004 row; rows with 10 and 5 give 15. It stays zero
            // when dt004 is empty.
            decimal SMPL_CST = 0;
            if (dt004.Rows.Count > 0)
            {
              foreach (DataRow dr in dt004.Rows)
              {
                SMPL_CST += dr["SMPL_CST"].ToDecimal();
              }
            }
            foreach (DataRow dr in dt.Rows)
            {
              // The same total is added to each monthly row, not split across them: DBTO 200 with
              // a total of 15 gives 215, and a second row with DBTO 300 gives 315.
              decimal amount = dr["DBTO"].ToDecimal() + SMPL_CST;
              xmlRequest.Append("<MGMT_CST>");
              xmlRequest.Append(dr["Created_Year"] != null ? ("<Created_Year>" + dr["Created_Year"].ToString() + "</Created_Year>") : "<Created_Year></Created_Year>");
              xmlRequest.Append(dr["Created_Month"] != null ? ("<Created_Month>" + dr["Created_Month"].ToString() + "</Created_Month>") : "<Created_Month></Created_Month>");
              // SMR carries the fixed marker 100 for rows from the default connection (200 for the
              // second), not the row's own SMR text.
              xmlRequest.Append(dr["SMR"] != null ? ("<SMR>" + 100.ToString() + "</SMR>") : "<SMR></SMR>");
              xmlRequest.Append(dr["DBTO"] != null ? ("<DBTO>" + amount.ToString() + "</DBTO>") : "<DBTO></DBTO>");
              // SMPL_CST is written as a value only when the total is positive; a zero or negative
              // total yields an empty element, although it was still added into DBTO above.
              if (SMPL_CST > 0)
              {
                xmlRequest.Append("<SMPL_CST>" + SMPL_CST.ToString() + "</SMPL_CST>");
              }
              else
              {
                xmlRequest.Append("<SMPL_CST></SMPL_CST>");
              }
              xmlRequest.Append("</MGMT_CST>");
              // Counts this connection's elements for the summary log line after both loops.
              r_sh_dataRows++;
            }
            log.Info("原本006数据已录入" + xmlRequest.Length.ToString() + "条。");
            log.Info("datarows关联到" + datarows.Count.ToString() + "条。");
            log.Info("006上海数据录入" + r_sh_dataRows.ToString() + "条。");

          }


          if (dataTable_jtyfjbk.Rows.Count > 0)
          {
            // Same steps as the block above, applied to the second connection: the total comes
            // from dt004_gz and each element's SMR is 200.
            decimal SMPL_CST = 0;
            if (dt004_gz.Rows.Count > 0)
            {
              foreach (DataRow dr in dt004_gz.Rows)
              {
                SMPL_CST += dr["SMPL_CST"].ToDecimal();
              }
            }
            foreach (DataRow dr in dataTable_jtyfjbk.Rows)
            {
              decimal amount = dr["DBTO"].ToDecimal() + SMPL_CST;
              xmlRequest.Append("<MGMT_CST>");
              xmlRequest.Append(dr["Created_Year"] != null ? ("<Created_Year>" + dr["Created_Year"].ToString() + "</Created_Year>") : "<Created_Year></Created_Year>");
              xmlRequest.Append(dr["Created_Month"] != null ? ("<Created_Month>" + dr["Created_Month"].ToString() + "</Created_Month>") : "<Created_Month></Created_Month>");
              xmlRequest.Append(dr["SMR"] != null ? ("<SMR>" + 200.ToString() + "</SMR>") : "<SMR></SMR>");
              xmlRequest.Append(dr["DBTO"] != null ? ("<DBTO>" + amount.ToString() + "</DBTO>") : "<DBTO></DBTO>");
              if (SMPL_CST > 0)
              {
                xmlRequest.Append("<SMPL_CST>" + SMPL_CST.ToString() + "</SMPL_CST>");
              }
              else
              {
                xmlRequest.Append("<SMPL_CST></SMPL_CST>");
              }
              xmlRequest.Append("</MGMT_CST>");
              r_jtyfjbk_dataRows++;
            }
            log.Info("原本006gz数据已录入" + xmlRequest.Length.ToString() + "条。");
            log.Info("datarows关联到" + datarows.Count.ToString() + "条。");
            log.Info("006广州数据录入" + r_jtyfjbk_dataRows.ToString() + "条。");

          }
          // Logs the number of MGMT_CST elements from both connections together.
          log.Info("006最终数据录入" + (r_jtyfjbk_dataRows + r_sh_dataRows).ToString() + "条。");

          // Closes the elements opened before the loops, in reverse order.
          xmlRequest.Append("</yerp:YERP_006_OA1_MT>");
          xmlRequest.Append("</soapenv:Body>");
          xmlRequest.Append("</soapenv:Envelope>");
          #endregion

          string SendData = xmlRequest.ToString();

          log.Info("YERP_006 xmlRequest:" + SendData);

          // Process-wide setting enabling TLS 1.0, 1.1 and 1.2; it applies to every later
          // connection made through ServicePointManager in this process, not only to the request
          // below.
          ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

          // The client presents a certificate loaded from a .pfx file, whose password is read from
          // the YERPClientp12PassWord configuration key.
          RestOpHelper RestClient = new RestOpHelper();
          RestClient.Clientp12path = @"C:\Users\Administrator\Desktop\yonyou-cert\wildcard.pfx";
          RestClient.Clientp12PassWord = LANTAVIAHelper.GetConfigString()["YERPClientp12PassWord"];

          //生产
          RestClient.Url = "https://sap-proxy.example/XISOAPAdapter/MessageServlet?senderParty=&senderService=YERP_P&receiverParty=&receiverService=&interface=YERP_006_OA1_SI&interfaceNamespace=http://sap-ns.example/YERP_006_MATN_COST";
          // Filled by RequestSAP through out parameters; both are only logged, so the run ends the
          // same way whatever status comes back.
          string statusCode, resultContent;

          // Posts SendData to the URL set above, authenticating with the YERPPassword
          // configuration value; an exception thrown here is logged by the catch below.
          RestClient.RequestSAP(RestClient.Url, 10000, SendData, "<SAP_USER>", LANTAVIAHelper.GetConfigString()["YERPPassword"], out statusCode, out resultContent);
          log.Info("YERP_006 statusCode:" + statusCode + "\r\n" + "resultContent:" + resultContent);

        }
      }
      catch (Exception ex)
      {
        // Logs the full exception; nothing is rethrown, so the caller still writes its end marker
        // after a failed run.
        log.Error(ex.ToString());
      }

    }

    /// <summary>
    /// Opens the .config file next to the assembly that calls this method, found as that assembly's
    /// Location plus ".config". It throws FileNotFoundException, with the path in the message, when
    /// the file is missing; errors from opening or parsing the file are rethrown unchanged.
    /// </summary>
    public static System.Configuration.Configuration GetConfig()
    {

      // GetCallingAssembly returns the assembly whose code called GetConfig, so a call from
      // another assembly would open that assembly's config file instead.
      Assembly myAssembly = Assembly.GetCallingAssembly();

      string CodeBase = string.Format("{0}.config", myAssembly.Location);
      if (!File.Exists(CodeBase))
      {
        throw new FileNotFoundException(CodeBase + "路径下的文件未找到！");
      }
      ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
      configFile.ExeConfigFilename = CodeBase;
      try
      {
        return ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
      }
      catch (Exception)
      {
        // A bare throw keeps the original stack trace of the configuration error.
        throw;
      }

    }
  }
}
