/*
 * Maps one row of dbo.LANTAVIAManufactureReceive to an object that LINQ to SQL can load, track and
 * write back. Each public property is backed by the private field named in its Column attribute's
 * Storage setting. LINQ to SQL writes those fields directly when it reads rows, so loading raises
 * no events. Every setter follows the same steps: skip if the value is equal, raise
 * PropertyChanging, store the value, then raise PropertyChanged with the property's name. The
 * DataContext's change tracker listens for PropertyChanging and copies the original values before
 * the first edit, which is how it later decides which columns belong in the UPDATE.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;

	/// <summary>
    /// 生产收货单主表
	/// </summary>
	[Table(Name="dbo.LANTAVIAManufactureReceive")]
    public class LANTAVIAManufactureReceive : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One static instance with an empty property name serves every PropertyChanging raise on
		/// every object of this type, so setters allocate nothing for it; listeners learn only that
		/// something on the object is about to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Primary key: the DataContext uses it to find the row on update and delete, and to map
		/// each loaded row to a single cached object. LINQ to SQL refuses to submit a tracked
		/// object whose key member has changed, so give it its value before the object is inserted
		/// or attached.
		/// </summary>
		private string _ID;
		
		private string _RCVCode;
		
		private string _Sequence;
		
		private string _SourceCode;
		
		private string _SourceSequence;
		
		private string _InvCode;
		
		/// <summary>
		/// Not nullable, so a new object starts at 0 and 0 is written unless it is set; RCVQuantity
		/// below is nullable, so there null and 0 are different values.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _RCVQuantity;
		
		private string _WHCode;
		
		private string _Type;
		
		private string _Status;
		
		private string _CreatePerson;
		
		/// <summary>
		/// Left unassigned, this stays at DateTime.MinValue (year 1), below the SQL datetime range
		/// that starts in 1753, so an insert fails unless this and _MTIME are set first.
		/// </summary>
		private System.DateTime _CreateDateTime;
		
		private string _RCVID;
		
		private string _RCVDetailID;
		
		private string _ExtensionID;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE;
		
		private string _InvDescribe;
		
		private string _OrderNumber;
		
		private string _OrderInvCode;
		
		private string _OrderInvDescribe;
		
		private string _BillType;
		
		private string _Remarks;
		
		private string _Unit;

		private string _StockIndicator;

		private string _RemarksTerm;

        private string _IsSerialNumber;
        private string _SAPSequence;

        /// <remarks>  
        /// ID为GUID  
        /// </remarks> 
        [Column(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String != compares by value and ordinally, so null against "" counts as a
				// change, as does "a" against "A"; assigning the same text again raises nothing
				// and leaves the row unmarked.
				if ((this._ID != value))
				{
					// This must come before the assignment: the change tracker copies the
					// still-unchanged fields when it hears this event. Swapping the two lines
					// would record the new value as the original and leave the column out of the
					// update.
					this.SendPropertyChanging();
					this._ID = value;
					// The string passed must match the property name exactly; the compiler does
					// not check it, and listeners match on it.
					this.SendPropertyChanged("ID");
				}
			}
		}
		
        /// <remarks>  
        /// 关联到ICSProcMaterialReceipt.Code
        /// </remarks> 
        [Column(Storage="_RCVCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string RCVCode
		{
			get
			{
				return this._RCVCode;
			}
			set
			{
				if ((this._RCVCode != value))
				{
					this.SendPropertyChanging();
					this._RCVCode = value;
					this.SendPropertyChanged("RCVCode");
				}
			}
		}
		
        [Column(Storage="_Sequence", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Sequence
		{
			get
			{
				return this._Sequence;
			}
			set
			{
				if ((this._Sequence != value))
				{
					this.SendPropertyChanging();
					this._Sequence = value;
					this.SendPropertyChanged("Sequence");
				}
			}
		}
		
        /// <remarks>  
        /// 当Type=1，关联到ICSProcMaterialPlan.Code或ICSPurchasPlan.Code
		/// 当Type=2，关联到ICSProcMaterialReceipt.Code
        /// </remarks> 
        [Column(Storage="_SourceCode", DbType="NVarChar(50)")]
		public string SourceCode
		{
			get
			{
				return this._SourceCode;
			}
			set
			{
				if ((this._SourceCode != value))
				{
					this.SendPropertyChanging();
					this._SourceCode = value;
					this.SendPropertyChanged("SourceCode");
				}
			}
		}
		
        /// <remarks>  
        /// 当Type=1，关联到ICSProcMaterialPlanDetail.Sequence或ICSPurchasPlanDetail.Sequence
		/// 当Type=2，关联到ICSProcMaterialReceiptDetail.Sequence
        /// </remarks> 
        [Column(Storage="_SourceSequence", DbType="NVarChar(50)")]
		public string SourceSequence
		{
			get
			{
				return this._SourceSequence;
			}
			set
			{
				if ((this._SourceSequence != value))
				{
					this.SendPropertyChanging();
					this._SourceSequence = value;
					this.SendPropertyChanged("SourceSequence");
				}
			}
		}
		
        [Column(Storage="_InvCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string InvCode
		{
			get
			{
				return this._InvCode;
			}
			set
			{
				if ((this._InvCode != value))
				{
					this.SendPropertyChanging();
					this._InvCode = value;
					this.SendPropertyChanged("InvCode");
				}
			}
		}
		
        /// <remarks>  
        /// 当Type=1，计划数量
		/// 当Type=2，单据数量
        /// </remarks> 
        [Column(Storage="_Quantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				// Decimal equality ignores scale, so replacing 5.0 with 5.000 compares equal; no
				// event fires, and the stored value keeps its single decimal place.
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
        /// <remarks>  
        /// 金额
        /// </remarks> 
        [Column(Storage="_Amount", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> Amount
		{
			get
			{
				return this._Amount;
			}
			set
			{
				// This is the lifted comparison on Nullable<decimal>: null against 0 counts as a
				// change and two nulls do not, so clearing a set amount raises both events and
				// writes NULL.
				if ((this._Amount != value))
				{
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
				}
			}
		}
		
        /// <remarks>  
        /// 收货数量
        /// </remarks> 
        [Column(Storage="_RCVQuantity", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> RCVQuantity
		{
			get
			{
				return this._RCVQuantity;
			}
			set
			{
				// Decimal(18,6) leaves 12 digits before the point and 6 after it. A value of 10^12
				// or more passes this setter but cannot be stored when the row is written.
				if ((this._RCVQuantity != value))
				{
					this.SendPropertyChanging();
					this._RCVQuantity = value;
					this.SendPropertyChanged("RCVQuantity");
				}
			}
		}
		
        /// <remarks>  
        /// 关联ICSWarehouse.Code
        /// </remarks> 
        [Column(Storage="_WHCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string WHCode
		{
			get
			{
				return this._WHCode;
			}
			set
			{
				if ((this._WHCode != value))
				{
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
				}
			}
		}
		
        /// <remarks>  
        /// 0：生产子件收货 1：采购子件收货 2->采购直接物料领料出库->生产收货，需要确认 3：采购成品入库->生产验退
        /// </remarks> 
        [Column(Storage="_Type", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				// The code is kept as text, so "1" and " 1" are different values, both here and in
				// any query that compares this column.
				if ((this._Type != value))
				{
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}
		
        /// <remarks>  
        /// Type=0：保存/已提交/已发货
        /// Type=2：已保存/已提交/（未提交状态）已发货/已收货/（已提交状态）（仓库）已确认/（部门）已确认
        /// </remarks> 
        [Column(Storage="_Status", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
				}
			}
		}
		
        [Column(Storage="_CreatePerson", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string CreatePerson
		{
			get
			{
				return this._CreatePerson;
			}
			set
			{
				if ((this._CreatePerson != value))
				{
					this.SendPropertyChanging();
					this._CreatePerson = value;
					this.SendPropertyChanged("CreatePerson");
				}
			}
		}
		
        [Column(Storage="_CreateDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime CreateDateTime
		{
			get
			{
				return this._CreateDateTime;
			}
			set
			{
				// DateTime != compares tick counts only and ignores Kind. Assigning the same ticks
				// marked Utc instead of Local raises nothing, and the old Kind stays.
				if ((this._CreateDateTime != value))
				{
					this.SendPropertyChanging();
					this._CreateDateTime = value;
					this.SendPropertyChanged("CreateDateTime");
				}
			}
		}
		
        [Column(Storage="_RCVID", DbType="NVarChar(50)")]
		public string RCVID
		{
			get
			{
				return this._RCVID;
			}
			set
			{
				if ((this._RCVID != value))
				{
					this.SendPropertyChanging();
					this._RCVID = value;
					this.SendPropertyChanged("RCVID");
				}
			}
		}
		
        [Column(Storage="_RCVDetailID", DbType="NVarChar(50)")]
		public string RCVDetailID
		{
			get
			{
				return this._RCVDetailID;
			}
			set
			{
				if ((this._RCVDetailID != value))
				{
					this.SendPropertyChanging();
					this._RCVDetailID = value;
					this.SendPropertyChanged("RCVDetailID");
				}
			}
		}
		
        /// <summary>
        /// The table column is NOT NULL, yet the string property accepts null. The rule is only
        /// enforced when the row is written, so a null here shows up as a failed insert or update,
        /// not at assignment; the same holds for every CanBeNull=false string.
        /// </summary>
        [Column(Storage="_ExtensionID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ExtensionID
		{
			get
			{
				return this._ExtensionID;
			}
			set
			{
				if ((this._ExtensionID != value))
				{
					this.SendPropertyChanging();
					this._ExtensionID = value;
					this.SendPropertyChanged("ExtensionID");
				}
			}
		}
		
        [Column(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MUSER
		{
			get
			{
				return this._MUSER;
			}
			set
			{
				if ((this._MUSER != value))
				{
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
				}
			}
		}
		
        [Column(Storage="_MUSERName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MUSERName
		{
			get
			{
				return this._MUSERName;
			}
			set
			{
				if ((this._MUSERName != value))
				{
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
				}
			}
		}
		
        [Column(Storage="_MTIME", DbType="DateTime NOT NULL")]
		public System.DateTime MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				if ((this._MTIME != value))
				{
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
				}
			}
		}
		
        [Column(Storage="_WorkPoint", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string WorkPoint
		{
			get
			{
				return this._WorkPoint;
			}
			set
			{
				if ((this._WorkPoint != value))
				{
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
				}
			}
		}
		
        [Column(Storage="_EATTRIBUTE", DbType="NVarChar(50)")]
		public string EATTRIBUTE
		{
			get
			{
				return this._EATTRIBUTE;
			}
			set
			{
				if ((this._EATTRIBUTE != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE = value;
					this.SendPropertyChanged("EATTRIBUTE");
				}
			}
		}
		
        [Column(Storage="_InvDescribe", DbType="NVarChar(40)")]
		public string InvDescribe
		{
			get
			{
				return this._InvDescribe;
			}
			set
			{
				if ((this._InvDescribe != value))
				{
					this.SendPropertyChanging();
					this._InvDescribe = value;
					this.SendPropertyChanged("InvDescribe");
				}
			}
		}

        /// <remarks>  
        /// 单据编号
        /// </remarks> 
        [Column(Storage="_OrderNumber", DbType="NVarChar(12)")]
		public string OrderNumber
		{
			get
			{
                return this._OrderNumber;
			}
			set
			{
				// The column is NVarChar(12) and LINQ to SQL does not check string length. A
				// longer number is accepted here and only fails when the server writes the row.
				if ((this._OrderNumber != value))
				{
					this.SendPropertyChanging();
					this._OrderNumber = value;
					this.SendPropertyChanged("OrderNumber");
				}
			}
		}

        /// <remarks>  
        /// 存货编码
        /// </remarks> 
        [Column(Storage="_OrderInvCode", DbType="NVarChar(18)")]
		public string OrderInvCode
		{
			get
			{
                return this._OrderInvCode;
			}
			set
			{
                if ((this._OrderInvCode != value))
				{
					this.SendPropertyChanging();
                    this._OrderInvCode = value;
                    this.SendPropertyChanged("OrderInvCode");
				}
			}
		}

        /// <remarks>  
        /// 存货名称
        /// </remarks> 
        [Column(Storage="_OrderInvDescribe", DbType="NVarChar(40)")]
		public string OrderInvDescribe
		{
			get
			{
                return this._OrderInvDescribe;
			}
			set
			{
                if ((this._OrderInvDescribe != value))
				{
					this.SendPropertyChanging();
                    this._OrderInvDescribe = value;
                    this.SendPropertyChanged("OrderInvDescribe");
				}
			}
		}

        /// <remarks>  
        /// 单据类型
        /// </remarks> 
        [Column(Storage="_BillType", DbType="NVarChar(1)")]
		public string BillType
		{
			get
			{
                return this._BillType;
			}
			set
			{
                // This is a one-character column; a longer code passes the setter and fails on
                // write, as with StockIndicator below.
                if ((this._BillType != value))
				{
					this.SendPropertyChanging();
                    this._BillType = value;
                    this.SendPropertyChanged("BillType");
				}
			}
		}

        /// <remarks>  
        /// 备注
        /// </remarks> 
        [Column(Storage="_Remarks", DbType="NVarChar(40)")]
		public string Remarks
		{
			get
			{
                return this._Remarks;
			}
			set
			{
                if ((this._Remarks != value))
				{
					this.SendPropertyChanging();
                    this._Remarks = value;
                    this.SendPropertyChanged("Remarks");
				}
			}
		}

        /// <remarks>  
        /// 单位
        /// </remarks> 
        [Column(Storage="_Unit", DbType="NVarChar(10)")]
		public string Unit
		{
			get
			{
                return this._Unit;
			}
			set
			{
                if ((this._Unit != value))
				{
					this.SendPropertyChanging();
                    this._Unit = value;
                    this.SendPropertyChanged("Unit");
				}
			}
		}

        /// <remarks>  
        /// 出入库标志
        /// </remarks> 
        [Column(Storage="_StockIndicator", DbType="NVarChar(1)")]
		public string StockIndicator
		{
			get
			{
                return this._StockIndicator;
			}
			set
			{
                if ((this._StockIndicator != value))
				{
					this.SendPropertyChanging();
                    this._StockIndicator = value;
                    this.SendPropertyChanged("StockIndicator");
				}
			}
		}

        /// <remarks>  
        /// 备注项(弹出框)
        /// </remarks> 
        [Column(Storage="_RemarksTerm", DbType="NVarChar(120)")]
		public string RemarksTerm
		{
			get
			{
                return this._RemarksTerm;
			}
			set
			{
                if ((this._RemarksTerm != value))
				{
					this.SendPropertyChanging();
                    this._RemarksTerm = value;
                    this.SendPropertyChanged("RemarksTerm");
				}
			}
		}

        /// <remarks>  
        /// 是否同步序列号(1、是；0、否)
        /// </remarks> 
        [Column(Storage="_IsSerialNumber", DbType="NVarChar(4)")]
        public string IsSerialNumber
        {
            get
            {
                return this._IsSerialNumber;
            }
            set
            {
                // The column is text, not bit: the setter accepts any string and nothing here
                // restricts or converts it to "1" or "0".
                if ((this._IsSerialNumber != value))
                {
                    this.SendPropertyChanging();
                    this._IsSerialNumber = value;
                    this.SendPropertyChanged("IsSerialNumber");
                }
            }
        }

        /// <remarks>  
        /// SAP行号
        /// </remarks> 
        [Column(Storage="_SAPSequence", DbType="VarChar(50)")]
        public string SAPSequence
        {
            get
            {
                return this._SAPSequence;
            }
            set
            {
                // This column is VarChar, not NVarChar like most columns here, so it is stored as
                // non-Unicode text.
                if ((this._SAPSequence != value))
                {
                    this.SendPropertyChanging();
                    this._SAPSequence = value;
                    this.SendPropertyChanged("SAPSequence");
                }
            }
        }
        /// <summary>
        /// The field sits next to its property rather than with the other fields; this has no
        /// effect on the mapping, which comes only from the Storage name in the attribute.
        /// </summary>
        private string _Desks;

        /// <remarks>  
        /// 工作台{工序单}
        /// </remarks> 
        [Column(Storage = "_Desks", DbType="NVarChar(50)")]
        public string Desks
        {
            get
            {
                return this._Desks;
            }
            set
            {
                if ((this._Desks != value))
                {
                    this.SendPropertyChanging();
                    this._Desks = value;
                    this.SendPropertyChanged("Desks");
                }
            }
        }
        /// <summary>
        /// Like _Desks, this field is bound to its column only through the Storage name below, so
        /// renaming the field also requires changing that string.
        /// </summary>
        private string _DispatcherName;

        /// <remarks>  
        /// 调度姓名
        /// </remarks> 
        [Column(Storage = "_DispatcherName", DbType="VarChar(50)")]
        public string DispatcherName
        {
            get
            {
                return this._DispatcherName;
            }
            set
            {
                if ((this._DispatcherName != value))
                {
                    this.SendPropertyChanging();
                    this._DispatcherName = value;
                    this.SendPropertyChanged("DispatcherName");
                }
            }
        }
        /// <summary>
        /// Implementing this event and PropertyChanged lets LINQ to SQL delay copying a loaded row
        /// until the first PropertyChanging, instead of keeping a copy of every row it reads.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This is virtual, so a derived class can see every field change in one place. It gets no
		/// property name, in line with the shared empty arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// Each call creates new arguments that carry the name. The event is raised only after the
        /// field holds the new value, so handlers that read the property back see the updated
        /// value.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
