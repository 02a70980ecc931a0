/*
 * Maps one row of dbo.LANTAVIAWareHouseLotInfoLog, which pairs a lot and item with an optional source
 * warehouse and location, an optional destination and a quantity. A row is identified by its own
 * ID, not by lot or transaction. Lot, item, quantity, lock flag, transaction type, business code,
 * user and work point columns are NOT NULL; the transaction reference, source, destination and ERP
 * columns may stay null. Each setter compares, raises PropertyChanging, stores the field and
 * raises PropertyChanged with its name, and skips both events when the value is unchanged. No
 * association attribute links this class to the lot tables, so queries match rows by comparing
 * LotNo or TransCode.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// 批次库存转移记录
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAWareHouseLotInfoLog")]
	public class LANTAVIAWareHouseLotInfoLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by all instances and all properties, so the changing notice carries the same args
		/// object no matter which column is about to be overwritten.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _ID;

		private string _Identification;
		
		private string _TransCode;
		
		private string _TransSequence;
		
		private string _LotNo;
		
		private string _InvCode;
		
		private string _FromWarehouseCode;
		
		private string _FromLocationCode;
		
		private string _ToWarehouseCode;
		
		private string _ToLocationCode;
		
		private decimal _Quantity;
		
		private string _Memo;
		
		private bool _Lock;
		
		private string _TransType;
		
		private string _BusinessCode;
		
		private System.Nullable<bool> _ERPUpload;
		
		private string _ERPID;
		
		private string _ERPDetailID;
		
		private string _ERPCode;
		
		private string _ERPSequence;
		
		private string _LogID;
		
		private string _MergeID;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.Nullable<System.DateTime> _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _EATTRIBUTE2;
		
		private string _EATTRIBUTE3;

		#region 构造函数

		/// <summary>
		/// Leaves every field at its default. LINQ to SQL uses this constructor when materializing
		/// rows and then writes the Storage fields directly, so no change events fire during a
		/// load.
		/// </summary>
		public LANTAVIAWareHouseLotInfoLog()
		{
		}

		#endregion

		#region 属性
		
		/// <summary>
		/// Sole primary key. Unlike the two lot tables, neither LotNo nor TransCode identifies a
		/// row here, so one lot or transaction can appear in any number of log rows.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String inequality compares contents. Assigning an equal string held in a
				// different instance raises no events and keeps the existing instance.
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Identification", DbType="NVarChar(50)")]
		public string Identification
		{
			get
			{
				return this._Identification;
			}
			set
			{
				if ((this._Identification != value))
				{
					this.SendPropertyChanging();
					this._Identification = value;
					this.SendPropertyChanged("Identification");
				}
			}
		}
		
		/// <summary>
		/// Allows 100 characters, while LANTAVIAInventoryLotDetail.TransCode allows 50. A code longer
		/// than 50 taken from here cannot be written into that table.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransCode", DbType="NVarChar(100)")]
		public string TransCode
		{
			get
			{
				return this._TransCode;
			}
			set
			{
				if ((this._TransCode != value))
				{
					this.SendPropertyChanging();
					this._TransCode = value;
					this.SendPropertyChanged("TransCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransSequence", DbType="NVarChar(50)")]
		public string TransSequence
		{
			get
			{
				return this._TransSequence;
			}
			set
			{
				if ((this._TransSequence != value))
				{
					this.SendPropertyChanging();
					this._TransSequence = value;
					this.SendPropertyChanged("TransSequence");
				}
			}
		}
		
		/// <summary>
		/// NOT NULL with CanBeNull=false. If the field is left null, the database refuses the
		/// insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LotNo", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string LotNo
		{
			get
			{
				return this._LotNo;
			}
			set
			{
				if ((this._LotNo != value))
				{
					this.SendPropertyChanging();
					this._LotNo = value;
					this.SendPropertyChanged("LotNo");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// All four source and destination columns are nullable and no setter checks them against
		/// each other. A row can hold only a source, only a destination, both, or neither.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FromWarehouseCode", DbType="NVarChar(50)")]
		public string FromWarehouseCode
		{
			get
			{
				return this._FromWarehouseCode;
			}
			set
			{
				if ((this._FromWarehouseCode != value))
				{
					this.SendPropertyChanging();
					this._FromWarehouseCode = value;
					this.SendPropertyChanged("FromWarehouseCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FromLocationCode", DbType="NVarChar(50)")]
		public string FromLocationCode
		{
			get
			{
				return this._FromLocationCode;
			}
			set
			{
				if ((this._FromLocationCode != value))
				{
					this.SendPropertyChanging();
					this._FromLocationCode = value;
					this.SendPropertyChanged("FromLocationCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ToWarehouseCode", DbType="NVarChar(50)")]
		public string ToWarehouseCode
		{
			get
			{
				return this._ToWarehouseCode;
			}
			set
			{
				if ((this._ToWarehouseCode != value))
				{
					this.SendPropertyChanging();
					this._ToWarehouseCode = value;
					this.SendPropertyChanged("ToWarehouseCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ToLocationCode", DbType="NVarChar(50)")]
		public string ToLocationCode
		{
			get
			{
				return this._ToLocationCode;
			}
			set
			{
				if ((this._ToLocationCode != value))
				{
					this.SendPropertyChanging();
					this._ToLocationCode = value;
					this.SendPropertyChanged("ToLocationCode");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) keeps six digits after the point and at most twelve before it, so a
		/// quantity of 10^12 or more does not fit. Decimal equality ignores scale: with 1.0 stored,
		/// assigning 1.00 counts as no change, so the field keeps 1.0 and no events fire.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		/// <summary>
		/// Up to 1000 characters, unlike the 50-character limit on most other text columns here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Memo", DbType="NVarChar(1000)")]
		public string Memo
		{
			get
			{
				return this._Memo;
			}
			set
			{
				if ((this._Memo != value))
				{
					this.SendPropertyChanging();
					this._Memo = value;
					this.SendPropertyChanged("Memo");
				}
			}
		}
		
		/// <summary>
		/// Bit NOT NULL backed by a plain bool, so a new object holds false until it is set and the
		/// column always receives a value on insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Lock", DbType="Bit NOT NULL")]
		public bool Lock
		{
			get
			{
				return this._Lock;
			}
			set
			{
				if ((this._Lock != value))
				{
					this.SendPropertyChanging();
					this._Lock = value;
					this.SendPropertyChanged("Lock");
				}
			}
		}
		
		/// <summary>
		/// Both TransType and BusinessCode are required. A null in either makes the insert fail in
		/// the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransType", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string TransType
		{
			get
			{
				return this._TransType;
			}
			set
			{
				if ((this._TransType != value))
				{
					this.SendPropertyChanging();
					this._TransType = value;
					this.SendPropertyChanged("TransType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BusinessCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string BusinessCode
		{
			get
			{
				return this._BusinessCode;
			}
			set
			{
				if ((this._BusinessCode != value))
				{
					this.SendPropertyChanging();
					this._BusinessCode = value;
					this.SendPropertyChanged("BusinessCode");
				}
			}
		}
		
		/// <summary>
		/// Nullable bit with three states. The lifted inequality treats null and false as
		/// different, so changing null to false raises both events, while null to null raises none.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPUpload", DbType="Bit")]
		public System.Nullable<bool> ERPUpload
		{
			get
			{
				return this._ERPUpload;
			}
			set
			{
				if ((this._ERPUpload != value))
				{
					this.SendPropertyChanging();
					this._ERPUpload = value;
					this.SendPropertyChanged("ERPUpload");
				}
			}
		}
		
		/// <summary>
		/// ERPID, ERPDetailID, ERPCode and ERPSequence are independent nullable 50-character
		/// columns. Setting one neither requires nor clears the others.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPID", DbType="NVarChar(50)")]
		public string ERPID
		{
			get
			{
				return this._ERPID;
			}
			set
			{
				if ((this._ERPID != value))
				{
					this.SendPropertyChanging();
					this._ERPID = value;
					this.SendPropertyChanged("ERPID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPDetailID", DbType="NVarChar(50)")]
		public string ERPDetailID
		{
			get
			{
				return this._ERPDetailID;
			}
			set
			{
				if ((this._ERPDetailID != value))
				{
					this.SendPropertyChanging();
					this._ERPDetailID = value;
					this.SendPropertyChanged("ERPDetailID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPCode", DbType="NVarChar(50)")]
		public string ERPCode
		{
			get
			{
				return this._ERPCode;
			}
			set
			{
				if ((this._ERPCode != value))
				{
					this.SendPropertyChanging();
					this._ERPCode = value;
					this.SendPropertyChanged("ERPCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ERPSequence", DbType="NVarChar(50)")]
		public string ERPSequence
		{
			get
			{
				return this._ERPSequence;
			}
			set
			{
				if ((this._ERPSequence != value))
				{
					this.SendPropertyChanging();
					this._ERPSequence = value;
					this.SendPropertyChanged("ERPSequence");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LogID", DbType="NVarChar(50)")]
		public string LogID
		{
			get
			{
				return this._LogID;
			}
			set
			{
				if ((this._LogID != value))
				{
					this.SendPropertyChanging();
					this._LogID = value;
					this.SendPropertyChanged("LogID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MergeID", DbType="NVarChar(50)")]
		public string MergeID
		{
			get
			{
				return this._MergeID;
			}
			set
			{
				if ((this._MergeID != value))
				{
					this.SendPropertyChanging();
					this._MergeID = value;
					this.SendPropertyChanged("MergeID");
				}
			}
		}
		
		/// <summary>
		/// MUSER and MUSERName are both NOT NULL and each is set separately. Updating one does not
		/// touch the other.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// DateTime2(7) has the same 100-nanosecond step as a DateTime tick, so values round-trip
		/// without the rounding applied by the datetime columns of the two lot tables. Being
		/// nullable, it also lets a row be inserted with no time at all.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime2(7)")]
		public System.Nullable<System.DateTime> MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				// Lifted comparison on Nullable<DateTime>: null to a value or a value to null
				// counts as a change, and two values are compared by ticks.
				if ((this._MTIME != value))
				{
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
				}
			}
		}
		
		/// <summary>
		/// Required and limited to 50 characters. The insert fails if it is null or longer.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		
		/// <summary>
		/// EATTRIBUTE1 to EATTRIBUTE3 are nullable 50-character columns handled like the others.
		/// The two lot tables map only EATTRIBUTE1, so EATTRIBUTE2 and EATTRIBUTE3 have no matching
		/// column there.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE2", DbType="NVarChar(50)")]
		public string EATTRIBUTE2
		{
			get
			{
				return this._EATTRIBUTE2;
			}
			set
			{
				if ((this._EATTRIBUTE2 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE2 = value;
					this.SendPropertyChanged("EATTRIBUTE2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE3", DbType="NVarChar(50)")]
		public string EATTRIBUTE3
		{
			get
			{
				return this._EATTRIBUTE3;
			}
			set
			{
				if ((this._EATTRIBUTE3 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE3 = value;
					this.SendPropertyChanged("EATTRIBUTE3");
				}
			}
		}
		#endregion
		#region INotifyPropertyChanged事件
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Virtual hook called by every setter before the field changes. An override that skips the
		/// base call silences PropertyChanging for all columns at once.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Builds new args on each call from the literal name passed by the setter. If a property
		/// is renamed without updating its string, listeners still receive the old name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		
	}
}
