/*
 * Copies manufacturing orders from each tenant's ERP database into the ICSMO table, building one
 * SQL batch per tenant and running it against the middle database. The batch first loads changed
 * orders into #TempMO. It then registers new attribute keys in LANTAVIAExtension, deletes ICSMO
 * rows whose ERP order is gone, updates existing rows, inserts new ones and finally adjusts
 * statuses. The extension step has to come first, because the update and insert join on those
 * extension rows. Placeholders {0} to {3} stay in the text until one string.Format at the end
 * fills them, and a static lock keeps runs from overlapping within the process.
 */
using Aspose.Cells;
using BrilaTro.FromERP.Model;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using System.Reflection;

namespace BrilaTro.FromERP
{
    public class LANTAVIAMo_OBDABEX : IJob
    {
        /// <summary>
        /// Static, so every instance of this job shares it and a second trigger waits until the
        /// running pass has finished.
        /// </summary>
        private static object key = new object();
        private static ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Quartz entry point that ignores the context. Exceptions are logged here and not
        /// rethrown, so none reaches the scheduler.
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
        /// Handles each row returned by GetERPDB in turn. An exception on one tenant is logged and
        /// ends the loop, so any later tenants wait for the next run.
        /// </summary>
        public void Execute()
        {
            try
            {
                // Every statement runs on this connection. The ERP tables are reached through the
                // database prefix that replaces {1}.
                var connectstring = LANTAVIAHelper.GetConnectString();
                var ServiceName = GetType().Namespace;
                var ERPtbName = LANTAVIAHelper.GetERPDB(connectstring);

                foreach (DataRow ERPDataRow in ERPtbName.Rows)
                {
                    // The template is reread for each tenant and formatted with the tenant id. For
                    // example, a template of DB{0} with tenant id 7 gives the prefix DB7.
                    string ERPDB = LANTAVIAHelper.GetConfigString()["ERPDB"];
                    string tenantid = ERPDataRow["TenantId"].ToString();
                    string tenantcode = ERPDataRow["TenantCode"].ToString();
                    string orgId = ERPDataRow["ErpID"].ToString();
                    // Job name plus tenant code, which identifies this tenant's pass to
                    // LANTAVIAHelper.Time.
                    string JobName = this.GetType().Name + tenantcode;
                
                    ERPDB = string.Format(ERPDB, tenantid);
                    // Each configured row adds one extra select column to #TempMO: ERPColumn AS
                    // WMSColumn, or an empty string AS WMSColumn when ERPColumn is blank. For
                    // example, rows (A.Code, Default1) and ('', Default2) give ",A.Code AS
                    // Default1,'' AS Default2". The leading comma is needed because {3} follows
                    // the last fixed column.
                    var strcolspan = "";
                    DataTable dtConfig = LANTAVIAHelper.GetConfigStr(connectstring, "ICSMO", ERPDataRow["TenantId"].ToString());
                    foreach (DataRow item in dtConfig.Rows)
                    {
                        if (item["ERPColumn"].ToString() == "")
                        {
                            strcolspan = strcolspan + ",'' AS " + item["WMSColumn"].ToString();
                        }
                        else
                        {
                            strcolspan = strcolspan + "," + item["ERPColumn"].ToString() + " AS " + item["WMSColumn"].ToString();
                        }
                    }
                    // Selects orders of this organization in state 2, 3 or 4 that changed since
                    // @LastTime. It leaves out business types 50, 52 and 2417, multi-routing
                    // orders and orders without an item. The OUTER APPLY takes only the latest
                    // start record with direction 0, which supplies ERPCreateUser and
                    // ERPStartUser, or NULL when no such record exists. MOStatus maps state 2 to
                    // initial, 3 to close and 4 to approval. Colspan is cast to NVARCHAR(500) so
                    // the later update has room for the key.
                    string strSql = @"
                                        select  distinct
                                        A.ID as ID,
                                        A.DocNO as MOCODE, 
										1 as Sequence,
										A7.Code as InvCode,
										A.ProductQty as Quantity,--生产数量
                                        A.CreatedBy as CreatePerson,
										A.CreatedOn as CreateDateTime,
										0 as Amount,
										0 as RCVQuantity,
										A13.Code as DepCode,
										A22.Code as WHCode,
										A23.Code as LocationCode,
                                        case when A.DocState=2 then  'mostatus_initial'
                                        when A.DocState=3 then  'mostatus_close'
                                        when A.DocState = 4 then 'mostatus_approval'
                                        else 'mostatus_initial' end as MOStatus,

                                        case when A.DocState=2 then  'mostatus_initial'
                                        when A.DocState=3 then  'mostatus_close'
                                        when A.DocState = 4 then 'mostatus_approval'
                                        else 'mostatus_initial' end as MOStatus_update,
                                        
                                        eev_filtered.evalue as DemandCode,

                                        A.DocState as DocState,
										A2.Description as MOMemo,
										A.StartDate  as StartDate,
										A.CompleteDate as DueDate,

                                        MS.CreatedBy AS ERPCreateUser,
                                        MS.StartManager AS ERPStartUser,
                                        a.TotalStartQty AS StartWorkQty,--开工数量
                                        Ot.Name as Default29,
										A.ID as MOID,
										A.ID as MODetailID,
                                        0 as WarehouseQuantity,
                                        0 as InitialQuantity,
                                        --A.DescFlexField_PrivateDescSeg2 as Default30,
										ISNULL(A.ModifiedOn,A.BusinessCreatedOn) as MTIME,
                                        isnull(A11.Code,'') ProjectCode,
                                        isnull(A.ProductLotNo,'') cBatch,
                                        '' version,
                                        isnull(brand.code,'') brand,
                                        isnull(cfv1.code,'') as cFree1,
                                        isnull(cfv2.code,'') as cFree2,
                                        isnull(cfv3.code,'') as cFree3,
                                        '' as cFree4,
                                        '' as cFree5,
                                        '' as cFree6,
                                        '' as cFree7,
                                        '' as cFree8,
                                        '' as cFree9,
                                        '' as cFree10,
                                        CAST('' AS NVARCHAR(500)) as Colspan
                                        ,'{0}' as TenantId
                                         ,A12.id as Org
                                        ,'' AS EATTRIBUTE1
                                        ,'' as NeedType
                                        ,A4.Name as MoDocType
                                        ,case when a.ActualCompleteDate is null then ''
                                        else Convert(varchar(10),a.ActualCompleteDate,120 ) end as ActualCompleteDate
                                            {3}
                                        INTO #TempMO
                                        from  {1}.dbo.MO_MO as A  With(NoLock)
                                        OUTER APPLY (SELECT TOP 1
                                                     StartQty,
                                                     CreatedBy,
                                                     StartManager          
                                                FROM   {1}.dbo.MO_MOStartInfo SI WITH (NOLOCK)
                                                WHERE  SI.MO = A.ID
                                                AND  SI.BusinessDirection = 0          
                                                ORDER BY SI.StartDatetime DESC) AS MS
                                        left join {1}.dbo.CBO_Supplier brand With(NoLock) on a.Supplier=brand.id
                                        left join {1}.dbo.CBO_FreeValue cfv1 With(NoLock) on a.ItemFreeInfo_ItemOpt1=cfv1.id
                                        left join {1}.dbo.CBO_FreeValue cfv2 With(NoLock) on a.ItemFreeInfo_ItemOpt2=cfv2.id
                                        left join {1}.dbo.CBO_FreeValue cfv3 With(NoLock) on a.ItemFreeInfo_ItemOpt3=cfv3.id

                                        LEFT JOIN 
										(SELECT  eev.evalue,eev.code FROM {1}.dbo.UBF_Sys_ExtEnumValue as eev
										 INNER JOIN {1}.dbo.UBF_Sys_ExtEnumType as eet ON eet.id = eev.ExtEnumType
										WHERE eet.Code = 'UFIDA.U9.CBO.Enums.DemandCodeEnum') AS eev_filtered ON a.DemandCode = eev_filtered.evalue

                                        left join {1}.dbo.[MO_MOMemo] as A1 With(NoLock) on (A.[ID] = A1.[MO])  
                                        left join {1}.dbo.[MO_MOMemo_Trl] as A2 With(NoLock) on (A2.SysMlFlag = 'zh-CN') and (A1.[ID] = A2.[ID])  
                                        left join {1}.dbo.[MO_MODocType] as A3 With(NoLock) on (A.[MODocType] = A3.[ID]) 
                                        left join {1}.dbo.[MO_MODocType_Trl] as A4 With(NoLock) on (A4.SysMlFlag = 'zh-CN') and (A3.[ID] = A4.[ID])  
                                        left join {1}.dbo.[Base_User] as A6 With(NoLock) on (A.ModifiedBy = A6.Code)  
                                        left join {1}.dbo.[CBO_ItemMaster] as A7 With(NoLock) on (A.[ItemMaster] = A7.[ID])
                                        left join {1}.dbo.[CBO_MrpInfo] as MI With(NoLock) on (MI.ItemMaster = A7.[ID])
                                        left join {1}.dbo.[CBO_Operators] as O With(NoLock) on (MI.[Planer] = O.[ID])
                                        left join {1}.dbo.[CBO_Operators_Trl] as Ot With(NoLock) on (Ot.SysMlFlag = 'zh-CN') and (Ot.[ID] = O.[ID])
                                        left join {1}.dbo.[MO_MO_Trl] as A8 With(NoLock) on (A8.SysMlFlag = 'zh-CN') and (A.[ID] = A8.[ID])  
                                        left join {1}.dbo.[CBO_BOMVersion] as A9 With(NoLock) on (A.[BOMVersion] = A9.[ID])  
                                        left join {1}.dbo.[CBO_ItemMaster_Trl] as A10 With(NoLock) on (A10.SysMlFlag = 'zh-CN') and (A7.[ID] = A10.[ID])  
                                        left join {1}.dbo.[CBO_Project] as A11 With(NoLock) on (A.[Project] = A11.[ID])  
                                        left join {1}.dbo.[Base_Organization] as A12 With(NoLock) on (A.[Org] = A12.[ID])  
                                        left join {1}.dbo.[CBO_Department] as A13 With(NoLock) on (A.[Department] = A13.[ID])  
                                        left join {1}.dbo.[CBO_Department_Trl] as A14 With(NoLock) on (A14.SysMlFlag = 'zh-CN') and (A13.[ID] = A14.[ID])
  
                                        LEFT JOIN {1}.dbo.[CBO_Wh] AS A22 With(NoLock) ON A22.ID=A.CompleteWh
                                        LEFT JOIN {1}.dbo.[CBO_Bin] AS A23 With(NoLock) ON A23.ID=A.CompleteBin

                                        where  (A.DocState=2 OR A.DocState=3 or A.DocState=4) 
                                            and  A.[BusinessType] != 50 
                                            and (A.[BusinessType] != 52) 
                                            and (A.[BusinessType] != 2417)  
                                            and (A.[IsMultiRouting] != 1) 
                                            and A.[ItemMaster] is not null 
                                            --and (A.[IsStartMO] != 1) 
                                            --and (eet.Code ='UFIDA.U9.CBO.Enums.DemandCodeEnum')
                                            and  ISNULL(A.ModifiedOn,A.BusinessCreatedOn)>=@LastTime 
                                            AND A12.id='{2}'


										";
                    // Builds the attribute key from fourteen parts joined by '~', with ISNULL on
                    // each part so that one NULL cannot make the whole key NULL. For example,
                    // ProjectCode P1 and batch B2 with everything else empty give P1~B2 followed
                    // by twelve tildes. #TempExtension keeps the distinct keys. When #TempMO is
                    // empty, RETURN ends the batch here, so nothing later runs, including the DROP
                    // TABLE statements.
                    strSql += @" update #TempMO 
                              set Colspan=isNULL(ProjectCode,'')+'~'+isNULL(cBatch,'')+'~'+isNULL(Version,'')+'~'+isNULL(Brand,'')+'~'+isNULL(cFree1,'')+'~'+isnull(cFree2,'')+'~'+isnull(cFree3,'')+'~'+isnull(cFree4,'')+'~'+isnull(cFree5,'')+'~'+isnull(cFree6,'')+'~'+isnull(cFree7,'')+'~'+isnull(cFree8,'')+'~'+isnull(cFree9,'')+'~'+isnull(cFree10,'')
                                
                                select distinct
                                Colspan, ProjectCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, TenantId, cBatch, version, brand
                                INTO #TempExtension
                                from  #TempMO
                                        IF NOT EXISTS(SELECT * FROM #TempMO)
                                        RETURN ";
                    // @LastTime is not declared anywhere in the text built so far. The batch
                    // passes through LANTAVIAHelper.Time together with the namespace, job name,
                    // tenant id and the name of the temp table to track.
                    strSql = LANTAVIAHelper.Time(ServiceName, JobName, tenantid, strSql, "#TempMO");
                    #region Extension
                    // Inserts only the keys that this tenant does not yet have in
                    // LANTAVIAExtension, so reruns add nothing twice. The match concatenates the
                    // raw columns, and these are non-null because of the ISNULL calls and the ''
                    // literals in the select.
                    Dictionary<string, string> dicExtension = new Dictionary<string, string>();
                    dicExtension.Add("BatchCode", "a.cBatch");
                    dicExtension.Add("version", "a.version");
                    dicExtension.Add("brand", "a.brand");
                    dicExtension.Add("ProjectCode", "a.ProjectCode");
                    dicExtension.Add("cFree1", "a.cFree1");
                    dicExtension.Add("cFree2", "a.cFree2");
                    dicExtension.Add("cFree3", "a.cFree3");
                    dicExtension.Add("cFree4", "a.cFree4");
                    dicExtension.Add("cFree5", "a.cFree5");
                    dicExtension.Add("cFree6", "a.cFree6");
                    dicExtension.Add("cFree7", "a.cFree7");
                    dicExtension.Add("cFree8", "a.cFree8");
                    dicExtension.Add("cFree9", "a.cFree9");
                    dicExtension.Add("cFree10", "a.cFree10");
                    dicExtension.Add("Colspan", "a.Colspan");
                    dicExtension.Add("CreationTime", "GetDate()");
                    dicExtension.Add("CreatorUserId", "'job'");
                    dicExtension.Add("CreatorUserName", "'job'");
                    // The tenant id is written into the text directly, not through a placeholder.
                    dicExtension.Add("TenantId", "'" + tenantid + "'");
                    strSql = strSql + LANTAVIAHelper.InsertSQL("LANTAVIAExtension", dicExtension) + @"#TempExtension a 
                        LEFT JOIN LANTAVIAExtension b  With(NoLock)ON a.ProjectCode+'~'+a.cBatch+'~'+a.Version+'~'+a.Brand+'~'+a.cFree1+'~'+a.cFree2+'~'+a.cFree3+'~'+a.cFree4+'~'+a.cFree5+'~'+a.cFree6+'~'+a.cFree7+'~'+a.cFree8+'~'+a.cFree9+'~'+a.cFree10=b.Colspan  and a.TenantId=b.TenantId
                        WHERE b.Colspan IS NULL";
                    #endregion

                    #region 删除数据
                    // Lists this tenant's ICSMO orders whose MODetailID no longer matches any
                    // MO_MO ID in the ERP database, then deletes them by order code. This check
                    // covers all of the tenant's rows, not only those changed since @LastTime, and
                    // it is not limited to the organization.
                    strSql = strSql + @" 
                                SELECT  a.MoCode INTO #tableICSMO
                                FROM ICSMO a With(NoLock)
                                LEFT JOIN {1}.dbo.[MO_MO] b With(NoLock) ON a.MODetailID=b.ID  
	                                WHERE a.TenantId='{0}' and b.DocNO IS NULL 

                                DELETE ICSMO 
                                WHERE TenantId='{0}' and  mocode IN ( SELECT MoCode from #tableICSMO)
                                ";
                    #endregion

                    #region 工单
                    // Columns written when an existing row is updated. MOSTATUS is not in this
                    // set, so an update never overwrites the status; the last step handles status
                    // instead. WarehouseQuantity takes the planned quantity, not the zero column
                    // of #TempMO.
                    Dictionary<string, string> dicMO = new Dictionary<string, string>();
                    dicMO.Add("MoCode", "a.MOCODE");
                    dicMO.Add("MoSeq", "a.Sequence");
                    dicMO.Add("ItemCode", "a.InvCode");
                    dicMO.Add("ERPStartUser", "a.ERPStartUser");
                    dicMO.Add("MoPlanQty", "a.Quantity");
                    dicMO.Add("MoStartQty", "a.StartWorkQty");
                    dicMO.Add("WarehouseQuantity", "a.Quantity");
                    dicMO.Add("Amount", "a.Amount");
                    dicMO.Add("DepCode", "a.DepCode");
                    dicMO.Add("WHCode", "a.WHCode");
                    dicMO.Add("LocationCode", "a.LocationCode");
                    dicMO.Add("MoPlanStartDate", "a.StartDate");
                    dicMO.Add("MoPlanEndDate", "a.DueDate");
                    dicMO.Add("MOMemo", "a.MOMemo");
                    dicMO.Add("MoUser", "a.CreatePerson");
                    dicMO.Add("MODOWNDATE", "a.CreateDateTime");
                    dicMO.Add("MOID", "a.MoId");
                    dicMO.Add("MODetailID", "a.MODetailID");
                    // Links the order to the LANTAVIAExtension row whose Colspan matches its
                    // attribute key.
                    dicMO.Add("ExtensionID", "c.ID");
                    dicMO.Add("LastModifierUserId", "'job'");
                    dicMO.Add("LastModifierUserName", "'job'");
                    dicMO.Add("LastModificationTime", "a.Mtime");
                    dicMO.Add("DocType", "a.MoDocType");
                    dicMO.Add("Erpstatus", "a.DocState");
                    dicMO.Add("MoType", "'normal'");
                    dicMO.Add("Default29", "a.Default29");
                    dicMO.Add("MOVER", "'1'");
                    dicMO.Add("ProjectCode", "a.ProjectCode");
                    // Item id taken from the ICSINVENTORY row with the same item code and tenant.
                    dicMO.Add("ItemId", "d.Id");
                    dicMO.Add("MOINPUTQTY", "0");
                    dicMO.Add("MOSCRAPQTY", "0");
                    dicMO.Add("MOACTQTY", "0");
                    dicMO.Add("CollectModel", "'SS'");
                    dicMO.Add("CollectType", "'collecttype_one'");
                    // Copies each configured WMSColumn from the alias of the same name that {3}
                    // added to #TempMO. Dictionary.Add throws on a name that is already present,
                    // such as MoCode, and that exception ends the whole pass.
                    foreach (DataRow item in dtConfig.Rows)
                    {
                        dicMO.Add(item["WMSColumn"].ToString(), "a." + item["WMSColumn"].ToString());
                    }
                    // Updates ICSMO rows matched by MODetailID and tenant. Because of the inner
                    // joins, an order whose item code is missing from ICSINVENTORY, or whose key
                    // is missing from LANTAVIAExtension, is neither updated here nor inserted
                    // below.
                    strSql = strSql + LANTAVIAHelper.UpdateSQL("b", dicMO) + @" #TempMO a
                            INNER JOIN ICSMO b With(NoLock) ON a.MODetailID=b.MODetailID  and a.TenantId=b.TenantId
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan  and a.TenantId=c.TenantId
                            WHERE a.TenantId='" + tenantid + "' ";
                    // These entries are added after the update text is built, so they are written
                    // only on insert. They cover initial status, creation data, creator and tenant
                    // id.
                    dicMO.Add("MOSTATUS", "a.MOStatus");
                    dicMO.Add("RCVQuantity", "a.RCVQuantity");
                    dicMO.Add("InitialQuantity", "a.InitialQuantity");
                    dicMO.Add("SegCode", "a.DepCode");
                    dicMO.Add("MoBom", "'1'");
                    dicMO.Add("ERPCreateUser", "a.ERPCreateUser");
                    dicMO.Add("CreationTime", "a.MTime");
                    dicMO.Add("CreatorUserId", "'job'");
                    dicMO.Add("CreatorUserName", "'job'");
                    dicMO.Add("TenantId", "'" + tenantid + "'");
                    // Inserts orders that have no ICSMO row for this tenant, restricted to
                    // organization {2}. The update has no organization filter of its own, but
                    // #TempMO already holds only that organization.
                    strSql = strSql + LANTAVIAHelper.InsertSQL("ICSMO", dicMO) + @" #TempMO a
                            LEFT JOIN ICSMO b With(NoLock) on a.MODetailID=b.MODetailID and b.TenantId='{0}'
                            INNER JOIN ICSINVENTORY d With(NoLock) ON a.InvCode=d.ItemCode   and a.TenantId=d.TenantId
                            inner join LANTAVIAExtension c With(NoLock) on a.Colspan=c.Colspan    and a.TenantId=c.TenantId
                           WHERE 1=1	and b.MoCode is null and  a.Org={2}  ";
                    // Adjusts status for rows in state 2 or 3. State 3 always closes the order,
                    // state 2 turns an approved order back to initial, and any other case keeps
                    // the current status. For example, an ICSMO row at mostatus_approval whose ERP
                    // state is now 2 becomes mostatus_initial. State 4 is never written here, so
                    // approval is set only on insert.
                    strSql = strSql + @" 
                                UPDATE ICSMO
                                SET   MoStatus =( CASE WHEN a.DocState = 3 THEN 'mostatus_close' 
                                                       WHEN (a.DocState = 2 and ICSMO.MoStatus='mostatus_approval') THEN 'mostatus_initial'
                                                       ELSE ICSMO.MoStatus END
                                                )
                                FROM   #TempMO AS a
                                WHERE  a.MODetailID = ICSMO.MODetailID
                                AND  a.TenantId = '{0}'
                                AND  a.DocState in ('2','3')";
                    #endregion

                    strSql = strSql + " DROP TABLE #TempMO";
                    strSql = strSql + " DROP TABLE #TempExtension ";
                    strSql = strSql + " DROP TABLE #tableICSMO ";
                    // Runs once over the whole batch: {0} is the tenant id, {1} the ERP database
                    // prefix, {2} the organization id and {3} the configured columns.
                    strSql = string.Format(strSql, tenantid, ERPDB, orgId, strcolspan);
                    // Logs the complete formatted batch at Info level before it runs.
                    log.Info(strSql);
                    LANTAVIAHelper.ExecuteDate(connectstring, strSql);
                }
            }

            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
