/*
 * Builds a management-expense ledger report from the general ledger and posts it as one SOAP
 * request. The Quartz entry point serialises runs with a static lock. Execute runs two ledger
 * scripts through GL_Ledger: one for subject 6601, from which only SMPL_CST and its key columns
 * are read, and one for 6602, which supplies the main rows. Each 6602 row becomes a MGMT_CST
 * element and takes SMPL_CST from the 6601 row with the same year, month, day and voucher number.
 * 6601 rows left unmatched are appended as elements of their own. GetConfig opens the calling
 * assembly's .config file and throws when the file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Linq;

using log4net;
using Quartz;
using System.Configuration;
using System.Data;

namespace BrilaTro.FromERP.U8
{
	/// <summary>
	/// 管理费用明细账同步任务
	/// </summary>
	public class YERP_006_gz : IJob
	{
		/// <summary>
		/// Static, so overlapping triggers of this job in one process run one after another.
		/// </summary>
		static Object key = new Object();

		static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		//Quartz的调度函数
		public void Execute(IJobExecutionContext context)
		{
			// The lock wait and the whole run sit inside the try, so exceptions are logged and
			// never reach Quartz.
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
		/// Has no await, so it runs synchronously inside the caller's lock. GetConfig throws when
		/// the .config file is missing; that exception lands in the catch below and ends the run
		/// before any query.
		/// </summary>
		public async void Execute()
		{
			try
			{
				var config = GetConfig();
				DateTime date1 = DateTime.Now;
				// An empty or missing setting ends the run after a log line, and nothing is sent.
				string conStr = LANTAVIAHelper.GetConfigString("SysConnectionString_gz");
				if (string.IsNullOrEmpty(conStr))
				{
					log.Info("YERP_006 conStr未找到。");
					return;
				}

				// These are period bounds in year-month form, January 2000 to January 2060, given
				// to both scripts as @beginPeriod and @endPeriod.
				string BginM = "200001";
				string EndM = "206001";
				string sql6 = @"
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
left join #test2 b on a.SPTDOC=b.SPTDOC and a.YYYY=b.YYYY and a.MM=b.MM and a.DD=b.DD
where a.sptdoc is not null

select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc,YYYY,MM,DD order by autoid) as group_idx from #test3)s where s.group_idx>1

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
where  a.iYear=2024 and ( bclose=0 and  ( ccode like N'6601%' or  ccode_name like N'6601%' or ccode_engl like N'6601%' or  chelp like N'6601%' )) and ccode <>'6601'  and b.SPTDOC is null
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


	select YYYY,MM,DD,A.SPTDOC as SPTDOC_NO,SMR,DBTO_AMT DBTO,CRDTO_AMT CRDTO,INVT,BLNC,WH_CST,TRNSF_CST,XBT_CST,NLD_CST,SMPL_CST,TRNSF_AGNC_CST,ADTV,NCLSN_CST,SVC_CST from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday

rollback transaction
";
				// Fills {0} and {1}. Any literal brace later added to the script must be doubled
				// for string.Format.
				sql6 = string.Format(sql6, BginM, EndM);
				log.Info("YERP_006_004查询 sql:" + sql6);
				// Before the final select, debits are summed per sub-code and voucher-day. The
				// loop then adds a zero row for each open 6601 sub-code of year 2024 that a
				// voucher-day lacks; the inner loop runs once per @k. The pivot gives one column
				// per sub-code from 660101 to 660109, and the SMPL_CST column is fed by 660105.
				// The closing rollback undoes the ledger table and the temp tables after the final
				// select has produced its rows.
				var dt6 = LANTAVIAHelper.ExecuteTable(conStr, sql6);
				log.Info("YERP_006_004查询 sql结果数量" + dt6.Rows.Count);

				// Same steps for subject 6602 into tempdb..glfymxz, with these differences:
				// padding takes only six-character sub-codes, the pivot has columns for 660201 to
				// 660230, INVT is returned as DBTO_CRDTO_DVSN, and rows are ordered by month.
				string sql = @"begin transaction

exec GL_Ledger @tblname=N'glfymxz',@KmCode=N'6602',@beginPeriod='{0}',@endPeriod='{1}',@bVouch=0,@bequal=1,@sum=0,@bMJ=1,@swhere=N'',@sAuth=N'',@ReportID=N'GL13',@ReportType=0,@iUnite=0

select autoid,iyear YYYY,imonth MM,iday DD,csign_no SPTDOC,cDigest SMR,cDCode ODR_ACC,md DBTO_AMT,mc CRDTO_AMT,tmpme tmpme
into #test from tempdb..glfymxz a

select  YYYY,SPTDOC,MM,DD,sum(DBTO_AMT) DBTO_AMT,sum(CRDTO_AMT) CRDTO_AMT,sum(isnull(tmpme,0)) tmpme
into #test2
from #test a 
where SPTDOC is not null and DD IS NOT NULL
group by SPTDOC,YYYY,MM,DD
order by SPTDOC

update a set DBTO_AMT=b.DBTO_AMT,a.CRDTO_AMT=b.CRDTO_AMT,a.tmpme=b.tmpme from  #test a 
left join #test2 b on a.SPTDOC=b.SPTDOC and a.YYYY=b.YYYY and a.MM=b.MM and a.DD=b.DD
where a.sptdoc is not null

select autoid,sptdoc,YYYY,MM,DD into #test3 from #test where sptdoc is not null

select s.* into #test4 from (select *,ROW_NUMBER() over (partition by sptdoc,YYYY,MM,DD order by autoid) as group_idx from #test3)s where s.group_idx>1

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
where  a.iYear=2024 and ( bclose=0 and  ( ccode like N'6602%' or  ccode_name like N'6602%' or ccode_engl like N'6602%' or  chelp like N'6602%' )) and ccode <>'6602'  and len(ccode)=6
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

	
	select YYYY,MM,DD,A.SPTDOC as SPTDOC_NO,SMR,DBTO_AMT DBTO,CRDTO_AMT CRDTO,INVT as DBTO_CRDTO_DVSN,BLNC,OFC_OPRT_CST,BZTRP_CST,TRSF_CST,BNFT_CST,NTTN_CST,SCLISRC,DDTN,NTRR_CST,VEHS_OPRT_CST,SVC_CST,VEHS_RNTL_CST,
OFC_RNTL_CST,PRPT_MGMT_CST,WTNELCT_CST,NWK_CST,TELE_CST,MEET_CST,PCL_CST,PNCST,CUN_CST,DPRCT_CST,EDU_CST,RPR_CST,LBPRTT_CST,BZ_PRMT_CST,TEST_CST,BK_CST,RCRT_CST,XBT_CST,RSNB_LOS

	from #test5 a left join #test9 b on a.SPTDOC=b.SPTDOC and a.MM=b.imonth and a.DD=b.iday  order by MM

rollback transaction
";
				sql = string.Format(sql, BginM, EndM);
				log.Info("YERP_006_gz sql:" + sql);
				// Each row is one voucher-day, or a line without a voucher number, carrying its
				// totals, running balance and debits per sub-code.
				var dt = LANTAVIAHelper.ExecuteTable(conStr, sql);
				log.Info("YERP_006_gz sql结果数量" + dt.Rows.Count);
				// With no 6602 rows nothing is sent, even when the 6601 query returned rows.
				if (dt.Rows.Count > 0)
				{
					// Holds the keys of 6601 rows already merged into a 6602 element, so the
					// second pass does not send them again.
					List<TempDatas> listdr = new List<TempDatas>();
					StringBuilder sbufferparam = new StringBuilder();
					// The envelope is built as text. The yerp namespace has the same value as the
					// interfaceNamespace in the request URL below.
					sbufferparam.Append("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:yerp=\"http://erp-customer.example/YERP_006_MATN_COST\">");
					sbufferparam.Append("<soapenv:Header/>");
					sbufferparam.Append("<soapenv:Body>");
					sbufferparam.Append("<yerp:YERP_006_OA1_MT>");
					foreach (DataRow row in dt.Rows)
					{
						sbufferparam.Append("<MGMT_CST>");
						// A database null converts to an empty string through ToString, so such a
						// field is written as an empty element.
						sbufferparam.Append(row["YYYY"] != null ? "<YYYY>" + row["YYYY"].ToString() + "</YYYY>" : "<YYYY></YYYY>");
						sbufferparam.Append(row["MM"] != null ? "<MM>" + row["MM"].ToString() + "</MM>" : "<MM></MM>");
						sbufferparam.Append(row["DD"] != null ? "<DD>" + row["DD"].ToString() + "</DD>" : "<DD></DD>");
						sbufferparam.Append(row["SPTDOC_NO"] != null ? "<SPTDOC_NO>" + row["SPTDOC_NO"].ToString() + "</SPTDOC_NO>" : "<SPTDOC_NO></SPTDOC_NO>");
						// In this loop SMR is the only value passed through
						// SecurityElement.Escape, which turns <, >, &, quotes and apostrophes into
						// entities.
						sbufferparam.Append(row["SMR"] != null ? "<SMR>" + System.Security.SecurityElement.Escape(row["SMR"].ToString()) + "</SMR>" : "<SMR></SMR>");
						sbufferparam.Append(row["DBTO"] != null ? "<DBTO>" + row["DBTO"].ToString() + "</DBTO>" : "<DBTO></DBTO>");
						sbufferparam.Append(row["CRDTO"] != null ? "<CRDTO>" + row["CRDTO"].ToString() + "</CRDTO>" : "<CRDTO></CRDTO>");
						// The 6602 script returns INVT under this name, holding '平', '贷' or '借'.
						sbufferparam.Append(row["DBTO_CRDTO_DVSN"] != null ? "<DBTO_CRDTO_DVSN>" + row["DBTO_CRDTO_DVSN"].ToString() + "</DBTO_CRDTO_DVSN>" : "<DBTO_CRDTO_DVSN></DBTO_CRDTO_DVSN>");
						sbufferparam.Append(row["BLNC"] != null ? "<BLNC>" + row["BLNC"].ToString() + "</BLNC>" : "<BLNC></BLNC>");
						// The cost columns come from the 6602 pivot, one per sub-code from 660201
						// to 660230. A voucher-day missing from the pivot gives DBNull, and so an
						// empty element.
						sbufferparam.Append(row["OFC_OPRT_CST"] != null ? "<OFC_OPRT_CST>" + row["OFC_OPRT_CST"].ToString() + "</OFC_OPRT_CST>" : "<OFC_OPRT_CST></OFC_OPRT_CST>");
						sbufferparam.Append(row["BZTRP_CST"] != null ? "<BZTRP_CST>" + row["BZTRP_CST"].ToString() + "</BZTRP_CST>" : "<BZTRP_CST></BZTRP_CST>");
						sbufferparam.Append(row["TRSF_CST"] != null ? "<TRSF_CST>" + row["TRSF_CST"].ToString() + "</TRSF_CST>" : "<TRSF_CST></TRSF_CST>");
						sbufferparam.Append(row["BNFT_CST"] != null ? "<BNFT_CST>" + row["BNFT_CST"].ToString() + "</BNFT_CST>" : "<BNFT_CST></BNFT_CST>");
						sbufferparam.Append(row["NTTN_CST"] != null ? "<NTTN_CST>" + row["NTTN_CST"].ToString() + "</NTTN_CST>" : "<NTTN_CST></NTTN_CST>");
						sbufferparam.Append(row["SCLISRC"] != null ? "<SCLISRC>" + row["SCLISRC"].ToString() + "</SCLISRC>" : "<SCLISRC></SCLISRC>");
						sbufferparam.Append(row["DDTN"] != null ? "<DDTN>" + row["DDTN"].ToString() + "</DDTN>" : "<DDTN></DDTN>");
						sbufferparam.Append(row["NTRR_CST"] != null ? "<NTRR_CST>" + row["NTRR_CST"].ToString() + "</NTRR_CST>" : "<NTRR_CST></NTRR_CST>");
						sbufferparam.Append(row["VEHS_OPRT_CST"] != null ? "<VEHS_OPRT_CST>" + row["VEHS_OPRT_CST"].ToString() + "</VEHS_OPRT_CST>" : "<VEHS_OPRT_CST></VEHS_OPRT_CST>");
						sbufferparam.Append(row["SVC_CST"] != null ? "<SVC_CST>" + row["SVC_CST"].ToString() + "</SVC_CST>" : "<SVC_CST></SVC_CST>");
						sbufferparam.Append(row["VEHS_RNTL_CST"] != null ? "<VEHS_RNTL_CST>" + row["VEHS_RNTL_CST"].ToString() + "</VEHS_RNTL_CST>" : "<VEHS_RNTL_CST></VEHS_RNTL_CST>");
						sbufferparam.Append(row["OFC_RNTL_CST"] != null ? "<OFC_RNTL_CST>" + row["OFC_RNTL_CST"].ToString() + "</OFC_RNTL_CST>" : "<OFC_RNTL_CST></OFC_RNTL_CST>");
						sbufferparam.Append(row["PRPT_MGMT_CST"] != null ? "<PRPT_MGMT_CST>" + row["PRPT_MGMT_CST"].ToString() + "</PRPT_MGMT_CST>" : "<PRPT_MGMT_CST></PRPT_MGMT_CST>");
						sbufferparam.Append(row["WTNELCT_CST"] != null ? "<WTNELCT_CST>" + row["WTNELCT_CST"].ToString() + "</WTNELCT_CST>" : "<WTNELCT_CST></WTNELCT_CST>");
						sbufferparam.Append(row["NWK_CST"] != null ? "<NWK_CST>" + row["NWK_CST"].ToString() + "</NWK_CST>" : "<NWK_CST></NWK_CST>");
						sbufferparam.Append(row["TELE_CST"] != null ? "<TELE_CST>" + row["TELE_CST"].ToString() + "</TELE_CST>" : "<TELE_CST></TELE_CST>");
						sbufferparam.Append(row["MEET_CST"] != null ? "<MEET_CST>" + row["MEET_CST"].ToString() + "</MEET_CST>" : "<MEET_CST></MEET_CST>");
						sbufferparam.Append(row["PCL_CST"] != null ? "<PCL_CST>" + row["PCL_CST"].ToString() + "</PCL_CST>" : "<PCL_CST></PCL_CST>");
						sbufferparam.Append(row["PNCST"] != null ? "<PNCST>" + row["PNCST"].ToString() + "</PNCST>" : "<PNCST></PNCST>");
						sbufferparam.Append(row["CUN_CST"] != null ? "<CUN_CST>" + row["CUN_CST"].ToString() + "</CUN_CST>" : "<CUN_CST></CUN_CST>");
						sbufferparam.Append(row["DPRCT_CST"] != null ? "<DPRCT_CST>" + row["DPRCT_CST"].ToString() + "</DPRCT_CST>" : "<DPRCT_CST></DPRCT_CST>");
						sbufferparam.Append(row["EDU_CST"] != null ? "<EDU_CST>" + row["EDU_CST"].ToString() + "</EDU_CST>" : "<EDU_CST></EDU_CST>");
						sbufferparam.Append(row["RPR_CST"] != null ? "<RPR_CST>" + row["RPR_CST"].ToString() + "</RPR_CST>" : "<RPR_CST></RPR_CST>");
						sbufferparam.Append(row["LBPRTT_CST"] != null ? "<LBPRTT_CST>" + row["LBPRTT_CST"].ToString() + "</LBPRTT_CST>" : "<LBPRTT_CST></LBPRTT_CST>");
						sbufferparam.Append(row["BZ_PRMT_CST"] != null ? "<BZ_PRMT_CST>" + row["BZ_PRMT_CST"].ToString() + "</BZ_PRMT_CST>" : "<BZ_PRMT_CST></BZ_PRMT_CST>");
						sbufferparam.Append(row["TEST_CST"] != null ? "<TEST_CST>" + row["TEST_CST"].ToString() + "</TEST_CST>" : "<TEST_CST></TEST_CST>");
						sbufferparam.Append(row["BK_CST"] != null ? "<BK_CST>" + row["BK_CST"].ToString() + "</BK_CST>" : "<BK_CST></BK_CST>");
						sbufferparam.Append(row["RCRT_CST"] != null ? "<RCRT_CST>" + row["RCRT_CST"].ToString() + "</RCRT_CST>" : "<RCRT_CST></RCRT_CST>");
						sbufferparam.Append(row["XBT_CST"] != null ? "<XBT_CST>" + row["XBT_CST"].ToString() + "</XBT_CST>" : "<XBT_CST></XBT_CST>");
						sbufferparam.Append(row["RSNB_LOS"] != null ? "<RSNB_LOS>" + row["RSNB_LOS"].ToString() + "</RSNB_LOS>" : "<RSNB_LOS></RSNB_LOS>");

						// Rows with an empty voucher number never take a 6601 value.
						if (dt6.Rows.Count > 0 && !string.IsNullOrEmpty(row["SPTDOC_NO"].ToString()))
						{
							// Matches on the string forms of year, month, day and voucher number.
							// For example, a 6602 row for month 3, day 15, voucher 12 finds the
							// 6601 row with those same values and the same year.
							var selectrows = dt6.Select("YYYY='" + row["YYYY"].ToString() + "' and MM='" + row["MM"].ToString() + "' and  DD='" + row["DD"].ToString() + "' and  SPTDOC_NO='" + row["SPTDOC_NO"].ToString() + "'");
							if (selectrows.Length > 0)
							{
								// Only the first matching row supplies SMPL_CST.
								var r = selectrows.FirstOrDefault();

								sbufferparam.Append(r["SMPL_CST"] != null ? "<SMPL_CST>" + r["SMPL_CST"].ToString() + "</SMPL_CST>" : "<SMPL_CST></SMPL_CST>");
								// Recorded so that the later pass over the 6601 rows skips this
								// voucher-day.
								TempDatas temp = new TempDatas() { YYYY = row["YYYY"].ToString(), MM = row["MM"].ToString(), DD = row["DD"].ToString(), SPTDOC_NO = row["SPTDOC_NO"].ToString() };
								listdr.Add(temp);

							}
						}

						sbufferparam.Append("</MGMT_CST>");
					}
					// Logs the envelope's length in characters so far.
					log.Info("原本006gz数据已录入" + sbufferparam.Length + "条。");
					log.Info("datarows关联到" + listdr.Count + "条。");
					// In the second pass, 6601 rows with no matching 6602 row are sent with only
					// the key fields and SMPL_CST. Example: 6602 vouchers A and B with 6601
					// vouchers A and C give three elements. A carries SMPL_CST, B has none, and C
					// holds only keys and SMPL_CST.
					if (dt6.Rows.Count > 0)
					{
						// Either branch appends 6601 rows whose voucher number is empty, since no
						// merged key has an empty one.
						foreach (DataRow dr6 in dt6.Rows)
						{
							if (listdr.Count > 0)
							{
								// Compares the same four string fields that the DataTable filter
								// above uses.
								var exists = listdr.Any(q => q.YYYY == dr6["YYYY"].ToString() && q.MM == dr6["MM"].ToString() && q.DD == dr6["DD"].ToString() && q.SPTDOC_NO == dr6["SPTDOC_NO"].ToString());
								log.Info("有关联数据" + listdr.Count + "条，过滤后exists结果为" + exists + "。");
								if (!exists)
								{
									sbufferparam.Append("<MGMT_CST>");
									sbufferparam.Append(dr6["YYYY"] != null ? "<YYYY>" + dr6["YYYY"].ToString() + "</YYYY>" : "<YYYY></YYYY>");
									sbufferparam.Append(dr6["MM"] != null ? "<MM>" + dr6["MM"].ToString() + "</MM>" : "<MM></MM>");
									sbufferparam.Append(dr6["DD"] != null ? "<DD>" + dr6["DD"].ToString() + "</DD>" : "<DD></DD>");
									sbufferparam.Append(dr6["SPTDOC_NO"] != null ? "<SPTDOC_NO>" + dr6["SPTDOC_NO"].ToString() + "</SPTDOC_NO>" : "<SPTDOC_NO></SPTDOC_NO>");
									sbufferparam.Append(dr6["SMPL_CST"] != null ? "<SMPL_CST>" + dr6["SMPL_CST"].ToString() + "</SMPL_CST>" : "<SMPL_CST></SMPL_CST>");
									sbufferparam.Append("</MGMT_CST>");
								}
							}
							else
							{
								sbufferparam.Append("<MGMT_CST>");
								sbufferparam.Append(dr6["YYYY"] != null ? "<YYYY>" + dr6["YYYY"].ToString() + "</YYYY>" : "<YYYY></YYYY>");
								sbufferparam.Append(dr6["MM"] != null ? "<MM>" + dr6["MM"].ToString() + "</MM>" : "<MM></MM>");
								sbufferparam.Append(dr6["DD"] != null ? "<DD>" + dr6["DD"].ToString() + "</DD>" : "<DD></DD>");
								sbufferparam.Append(dr6["SPTDOC_NO"] != null ? "<SPTDOC_NO>" + dr6["SPTDOC_NO"].ToString() + "</SPTDOC_NO>" : "<SPTDOC_NO></SPTDOC_NO>");
								sbufferparam.Append(dr6["SMPL_CST"] != null ? "<SMPL_CST>" + dr6["SMPL_CST"].ToString() + "</SMPL_CST>" : "<SMPL_CST></SMPL_CST>");
								sbufferparam.Append("</MGMT_CST>");
							}
						}
					}
					log.Info("最终006数据录入" + sbufferparam.Length + "条。");
					// Closes the message, body and envelope elements opened before the row loop.
					sbufferparam.Append("</yerp:YERP_006_OA1_MT>");
					sbufferparam.Append("</soapenv:Body>");
					sbufferparam.Append("</soapenv:Envelope>");
					string xmlRequest = sbufferparam.ToString();

					log.Info("YERP_006 xmlRequest:" + xmlRequest);
					// Sets the process-wide protocol list that ServicePointManager uses for later
					// HTTPS connections, here TLS 1.0, 1.1 and 1.2.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

					// The client certificate is loaded from a fixed file path, with its password
					// read from the YERPClientp12PassWord_gz setting.
					RestOpHelper restOpHelper = new RestOpHelper();
					restOpHelper.Clientp12path = @"C:\Users\Administrator\Desktop\yonyou-cert\wildcard.pfx";
					restOpHelper.Clientp12PassWord = LANTAVIAHelper.GetConfigString()["YERPClientp12PassWord_gz"];
					// This URL is passed to RequestSAP below as its first argument.
					restOpHelper.Url = "https://erp-gateway.example/XISOAPAdapter/MessageServlet?senderParty=&senderService=YERP_P&receiverParty=&receiverService=&interface=YERP_006_OA1_SI&interfaceNamespace=http://erp-customer.example/YERP_006_MATN_COST";


					// Sends the envelope with user IF_YERP and the password from the
					// YERPPassword_gz setting. The returned status code and body are logged, and
					// the run ends there whatever they contain.
					restOpHelper.RequestSAP(restOpHelper.Url, 10000, xmlRequest, "IF_YERP", LANTAVIAHelper.GetConfigString()["YERPPassword_gz"], out string statusCode, out string resultContent);
					log.Info("YERP_006 statusCode:" + statusCode + "\r\nresultContent:" + resultContent);
				}
			}
			catch (Exception ex)
			{
				// Logged and swallowed, so the Quartz entry point also sees no error.
				log.Error(ex.ToString());
			}
		}

		/// <summary>
		/// Opens the file named after the calling assembly's location plus ".config"; for example,
		/// Jobs.dll maps to Jobs.dll.config.
		/// </summary>
		public static Configuration GetConfig()
		{
			// GetCallingAssembly gives the assembly of the method that called GetConfig, so the
			// file found depends on the caller.
			Assembly frmAssembly = Assembly.GetCallingAssembly();
			string fileName = string.Format("{0}.config",
				frmAssembly.Location);
			// A missing file throws FileNotFoundException, with the full path in its message.
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException(fileName + "路径下的文件未找到！");
			}

			ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
			configFile.ExeConfigFilename = fileName;
			try
			{
				// Reads the mapped file as an exe configuration with no user-level overrides. The
				// catch rethrows any exception unchanged.
				return ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
			}
			catch (Exception)
			{
				throw;
			}
		}


	}
}
