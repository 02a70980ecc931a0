/*
 * Exposes the entity tables that queries start from as properties of the data context. Each
 * property returns GetTable<T>() for its entity type. A LINQ query written against that table is
 * translated to SQL through the attribute mapping set up in the context's constructors. Objects
 * read through it are tracked by that same context until SubmitChanges writes inserts, updates and
 * deletes. The properties hold no state of their own; caching and change tracking live in the
 * DataContext base.
 */
namespace BrilaTro.Frame.Data.Entity
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;

    public partial class FramDataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// Every accessor here has one shape: a read-only property named after its entity type, so
        /// callers write context.ICSMOApply.Where(...) and never call GetTable themselves.
        /// </summary>
        public System.Data.Linq.Table<ICSMOApply> ICSMOApply
        {
            get
            {
                // GetTable<T> does not query the database; it only returns a queryable table
                // object. It fails with an exception if T carries no table mapping in the
                // context's mapping source, so any entity type listed here must carry its
                // TableAttribute.
                return this.GetTable<ICSMOApply>();
            }
        }

        public System.Data.Linq.Table<ICSMOApplyNeg> ICSMOApplyNeg
        {
            get
            {
                return this.GetTable<ICSMOApplyNeg>();
            }
        }

        public System.Data.Linq.Table<ICSMOApplyNegDetail> ICSMOApplyNegDetail
        {
            get
            {
                return this.GetTable<ICSMOApplyNegDetail>();
            }
        }

        public System.Data.Linq.Table<LANTAVIATransfer> LANTAVIATransfer
        {
            get
            {
                return this.GetTable<LANTAVIATransfer>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAManufactureReceive> LANTAVIAManufactureReceive
        {
            get
            {
                return this.GetTable<LANTAVIAManufactureReceive>();
            }
        }

        public System.Data.Linq.Table<ICSSDN> ICSSDN
        {
            get
            {
                return this.GetTable<ICSSDN>();
            }
        }

        /// <summary>
        /// Reading this property on two different FramDataContext instances gives two tables with
        /// separate identity caches. Changes made to an object loaded through one context are not
        /// seen by SubmitChanges on the other.
        /// </summary>
        public System.Data.Linq.Table<LANTAVIAInventoryLotDetail> LANTAVIAInventoryLotDetail
        {
            get
            {
                return this.GetTable<LANTAVIAInventoryLotDetail>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAWareHouseLotInfoLog> LANTAVIAWareHouseLotInfoLog
        {
            get
            {
                return this.GetTable<LANTAVIAWareHouseLotInfoLog>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAInventoryLot> LANTAVIAInventoryLot
        {
            get
            {
                return this.GetTable<LANTAVIAInventoryLot>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAWareHouseLotInfo> LANTAVIAWareHouseLotInfo
        {
            get
            {
                return this.GetTable<LANTAVIAWareHouseLotInfo>();
            }
        }

        public System.Data.Linq.Table<LANTAVIALocation> LANTAVIALocation
        {
            get
            {
                return this.GetTable<LANTAVIALocation>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAWarehouse> LANTAVIAWarehouse
        {
            get
            {
                return this.GetTable<LANTAVIAWarehouse>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAOtherOut> LANTAVIAOtherOut
        {
            get
            {
                return this.GetTable<LANTAVIAOtherOut>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAOtherIn> LANTAVIAOtherIn
        {
            get
            {
                return this.GetTable<LANTAVIAOtherIn>();
            }
        }

        public System.Data.Linq.Table<ICSOApply> ICSOApply
        {
            get
            {
                return this.GetTable<ICSOApply>();
            }
        }

        public System.Data.Linq.Table<Sys_SRM_Items> Sys_SRM_Items
        {
            get
            {
                return this.GetTable<Sys_SRM_Items>();
            }
        }

        public System.Data.Linq.Table<Sys_SRM_ItemsDetail> Sys_SRM_ItemsDetail
        {
            get
            {
                return this.GetTable<Sys_SRM_ItemsDetail>();
            }
        }

        public System.Data.Linq.Table<NORVAREX_HGLog> NORVAREX_HGLog
        {
            get
            {
                return this.GetTable<NORVAREX_HGLog>();
            }
        }

        public System.Data.Linq.Table<ICSMTDOC> ICSMTDOC
        {
            get
            {
                return this.GetTable<ICSMTDOC>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAInventoryDetail> LANTAVIAInventoryDetail
        {
            get
            {
                return this.GetTable<LANTAVIAInventoryDetail>();
            }
        }

        public System.Data.Linq.Table<LANTAVIADeliveryNotice> LANTAVIADeliveryNotice
        {
            get
            {
                return this.GetTable<LANTAVIADeliveryNotice>();
            }
        }

        public System.Data.Linq.Table<LANTAVIAInventoryAge> LANTAVIAInventoryAge
        {
            get
            {
                // The getter runs on every access, but the base DataContext keeps the table it
                // created for each entity type. Repeated reads therefore cost little, and holding
                // the returned table in a local variable gives the same object.
                return this.GetTable<LANTAVIAInventoryAge>();
            }
        }
    }
}
#pragma warning restore 1591
