/*
 * Maps one row of dbo.ICSSDN for LINQ to SQL: a delivery line tied to a sales-order line, a
 * customer and a warehouse. LINQ to SQL fills the Storage fields directly on load, so reading
 * raises no events. Each setter skips equal values, announces the coming change, stores the value,
 * and then announces the change by property name. The change tracker depends on that order to copy
 * the original values, so only edited columns reach the UPDATE, and assigning an equal value
 * leaves the row unchanged.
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
    /// 销售送货单主表
	/// </summary>
	[Table(Name="dbo.ICSSDN")]
    public class ICSSDN : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// This is created once for the type, not per object; every setter on every instance passes
		/// this same object, whose PropertyName is empty.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Primary key, used to locate the row on update or delete and to keep one cached object
		/// per row; LINQ to SQL will not submit a change to it on a tracked object.
		/// </summary>
		private string _ID;
		
		private string _SDNCode;
		
		private string _Sequence;
		
		/// <summary>
		/// Together with _SOSequence this is NOT NULL in the table, so the row cannot be written
		/// until both are filled.
		/// </summary>
		private string _SOCode;
		
		private string _SOSequence;
		
		private string _CusCode;
		
		private string _CusName;
		
		private string _Type;
		
		/// <summary>
		/// Left unassigned, this stays at DateTime.MinValue, outside the SQL datetime range, so the
		/// insert fails; the same is true of _CreateDateTime and _MTIME.
		/// </summary>
		private System.DateTime _ArriveDate;
		
		private string _WHCode;
		
		private string _InvCode;
		
		/// <summary>
		/// Non-nullable and 0 on a new object, while _SDNQuantity is nullable, so a missing
		/// delivered quantity is null there, not 0.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _SDNQuantity;
		
		private string _CreatePerson;
		
		private System.DateTime _CreateDateTime;
		
		private string _Status;
		
		private string _SDNID;
		
		private string _SDNDetailID;
		
		private string _ExtensionID;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _Points;
		
		private string _DeliveryType;
		
		private string _DeliveryDescribe;
		
		private string _InvDescribe;
		
		private string _OtherDescribe;
		
		private string _SalesUnit;

        private string _StockIndicator;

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
				// Assigning the value ID already has does nothing: no events, and the row is not
				// marked for update. null and "" are not equal here.
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
        /// <remarks>  
        /// 关联到ICSSDN.Code
        /// </remarks> 
        [Column(Storage="_SDNCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SDNCode
		{
			get
			{
				return this._SDNCode;
			}
			set
			{
				if ((this._SDNCode != value))
				{
					// This runs before the field is written, so the tracker's copy still holds the
					// old value; reversing the steps would hide this column from the update.
					this.SendPropertyChanging();
					this._SDNCode = value;
					this.SendPropertyChanged("SDNCode");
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
        /// 关联ICSSalesOrder.Code
        /// </remarks> 
        [Column(Storage="_SOCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SOCode
		{
			get
			{
				return this._SOCode;
			}
			set
			{
				if ((this._SOCode != value))
				{
					this.SendPropertyChanging();
					this._SOCode = value;
					this.SendPropertyChanged("SOCode");
				}
			}
		}
		
        /// <remarks>  
        /// 关联ICSSalesOrderDetail.Sequence
        /// </remarks> 
        [Column(Storage="_SOSequence", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string SOSequence
		{
			get
			{
				return this._SOSequence;
			}
			set
			{
				if ((this._SOSequence != value))
				{
					this.SendPropertyChanging();
					this._SOSequence = value;
					this.SendPropertyChanged("SOSequence");
				}
			}
		}
		
        /// <remarks>  
        /// 关联ICSCustomer.Code
        /// </remarks> 
        [Column(Storage="_CusCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string CusCode
		{
			get
			{
				return this._CusCode;
			}
			set
			{
				if ((this._CusCode != value))
				{
					this.SendPropertyChanging();
					this._CusCode = value;
					this.SendPropertyChanged("CusCode");
				}
			}
		}
		
        /// <summary>
        /// CusName is much wider than the other text columns here at 500 characters, and it is also
        /// NOT NULL, so an empty string is accepted but null fails on write.
        /// </summary>
        [Column(Storage="_CusName", DbType="NVarChar(500) NOT NULL", CanBeNull=false)]
		public string CusName
		{
			get
			{
				return this._CusName;
			}
			set
			{
				if ((this._CusName != value))
				{
					this.SendPropertyChanging();
					this._CusName = value;
					this.SendPropertyChanged("CusName");
				}
			}
		}
		
        /// <remarks>  
        /// 0：生产母件入库 1：销售成品出库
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
				// The code is held as text and compared ordinally; nothing here limits it to the
				// values the remark lists.
				if ((this._Type != value))
				{
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}
		
        [Column(Storage="_ArriveDate", DbType="DateTime NOT NULL")]
		public System.DateTime ArriveDate
		{
			get
			{
				return this._ArriveDate;
			}
			set
			{
				// DateTime != ignores Kind and compares ticks only, so changing only the Kind of
				// an unchanged date raises no event and is not saved.
				if ((this._ArriveDate != value))
				{
					this.SendPropertyChanging();
					this._ArriveDate = value;
					this.SendPropertyChanged("ArriveDate");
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
		
        [Column(Storage="_Quantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				// Decimal equality ignores trailing zeros: 12.5 and 12.500 are equal, so setting
				// one over the other fires nothing and keeps the stored scale.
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
				// Lifted nullable comparison: null against 0 is a change, so setting 0 where the
				// value was null raises both events and writes 0.
				if ((this._Amount != value))
				{
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
				}
			}
		}
		
        [Column(Storage="_SDNQuantity", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> SDNQuantity
		{
			get
			{
				return this._SDNQuantity;
			}
			set
			{
				// Decimal(18,6) leaves 12 integer digits: 999999999999.5 fits, but 1000000000000
				// passes this setter and fails when the row is written.
				if ((this._SDNQuantity != value))
				{
					this.SendPropertyChanging();
					this._SDNQuantity = value;
					this.SendPropertyChanged("SDNQuantity");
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
				if ((this._CreateDateTime != value))
				{
					this.SendPropertyChanging();
					this._CreateDateTime = value;
					this.SendPropertyChanged("CreateDateTime");
				}
			}
		}
		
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
		
        [Column(Storage="_SDNID", DbType="NVarChar(50)")]
		public string SDNID
		{
			get
			{
				return this._SDNID;
			}
			set
			{
				if ((this._SDNID != value))
				{
					this.SendPropertyChanging();
					this._SDNID = value;
					this.SendPropertyChanged("SDNID");
				}
			}
		}
		
        [Column(Storage="_SDNDetailID", DbType="NVarChar(50)")]
		public string SDNDetailID
		{
			get
			{
				return this._SDNDetailID;
			}
			set
			{
				if ((this._SDNDetailID != value))
				{
					this.SendPropertyChanging();
					this._SDNDetailID = value;
					this.SendPropertyChanged("SDNDetailID");
				}
			}
		}
		
        /// <summary>
        /// The column is NOT NULL but the property takes null; the check only happens when the row
        /// is written, so a missing ExtensionID surfaces as a failed insert or update.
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
		
        [Column(Storage="_EATTRIBUTE1", DbType="NVarChar(50)")]
		public string EATTRIBUTE1
		{
			get
			{
				return this._EATTRIBUTE1;
			}
			set
			{
				if ((this._EATTRIBUTE1 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
				}
			}
		}
		
        /// <summary>
        /// This is a four-character column. LINQ to SQL does not check length, so a longer value is
        /// accepted here and rejected only by the server.
        /// </summary>
        [Column(Storage="_Points", DbType="NVarChar(4)")]
		public string Points
		{
			get
			{
				return this._Points;
			}
			set
			{
				if ((this._Points != value))
				{
					this.SendPropertyChanging();
					this._Points = value;
					this.SendPropertyChanged("Points");
				}
			}
		}
		
        /// <summary>
        /// DeliveryType is also four characters wide; the same write-time length check applies.
        /// </summary>
        [Column(Storage="_DeliveryType", DbType="NVarChar(4)")]
		public string DeliveryType
		{
			get
			{
				return this._DeliveryType;
			}
			set
			{
				if ((this._DeliveryType != value))
				{
					this.SendPropertyChanging();
					this._DeliveryType = value;
					this.SendPropertyChanged("DeliveryType");
				}
			}
		}
		
        /// <summary>
        /// Twenty characters at most; as elsewhere, the limit is enforced only when the row is
        /// written.
        /// </summary>
        [Column(Storage="_DeliveryDescribe", DbType="NVarChar(20)")]
		public string DeliveryDescribe
		{
			get
			{
				return this._DeliveryDescribe;
			}
			set
			{
				if ((this._DeliveryDescribe != value))
				{
					this.SendPropertyChanging();
					this._DeliveryDescribe = value;
					this.SendPropertyChanged("DeliveryDescribe");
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
		
        [Column(Storage="_OtherDescribe", DbType="NVarChar(80)")]
		public string OtherDescribe
		{
			get
			{
				return this._OtherDescribe;
			}
			set
			{
				if ((this._OtherDescribe != value))
				{
					this.SendPropertyChanging();
					this._OtherDescribe = value;
					this.SendPropertyChanged("OtherDescribe");
				}
			}
		}

        /// <remarks>  
        /// 销售单位
        /// </remarks> 
        [Column(Storage="_SalesUnit", DbType="NVarChar(10)")]
		public string SalesUnit
		{
			get
			{
                return this._SalesUnit;
			}
			set
			{
                if ((this._SalesUnit != value))
				{
					this.SendPropertyChanging();
                    this._SalesUnit = value;
                    this.SendPropertyChanged("SalesUnit");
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
                // Kept as text, not bit; any string passes, and nothing converts it to or checks
                // it against "1" and "0".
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
                // A VarChar column among mostly NVarChar ones, so this value is stored as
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
        /// Raised by every setter before it stores a value. LINQ to SQL subscribes to it on objects
        /// it tracks, so it can copy a row's original values only once the row is first edited.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This is virtual, so a derived type can observe every change in one place, though it
		/// receives no property name.
		/// </summary>
		protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// It builds fresh arguments with the given name and raises them after the field is
        /// updated, so handlers that read the property see the new value.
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
