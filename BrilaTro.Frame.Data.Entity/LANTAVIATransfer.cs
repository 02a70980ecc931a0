/*
 * Maps one row of dbo.LANTAVIATransfer to an object that LINQ to SQL loads, tracks and saves. A row
 * describes a quantity of an item moving from a source warehouse and optional location to a target
 * warehouse and optional location, along with creator, status and extra descriptive columns. On
 * load, LINQ to SQL fills the private fields named by each Storage setting directly, so no setter
 * logic runs. Each public setter skips equal values and otherwise runs the Changing hook,
 * PropertyChanging, the field store, PropertyChanged and the Changed hook, in that order. Because
 * PropertyChanging fires before the store, the data context can copy an entity's original values
 * at its first edit instead of keeping a copy of every loaded row.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIATransfer")]
	public partial class LANTAVIATransfer : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Backs the primary key. Nothing generates it in the database, so every new transfer row
		/// needs a caller-supplied ID before insert.
		/// </summary>
		private string _ID;

		private string _TransferNO;

		private string _Sequence;

		/// <summary>
		/// Both warehouse codes are NOT NULL columns, while the two location codes allow null. A
		/// transfer must name its source and target warehouses, but it may leave the locations
		/// empty.
		/// </summary>
		private string _FromWarehouseCode;

		private string _FromLocationCode;

		private string _ToWarehouseCode;

		private string _ToLocationCode;

		/// <summary>
		/// This is a NOT NULL column with no default on the object side. A new instance holds null
		/// here until Status is assigned, and inserting it in that state is refused by the
		/// database.
		/// </summary>
		private string _Status;

		private string _InvCode;

		/// <summary>
		/// Quantity is a non-nullable decimal and starts at 0, so an unset quantity is saved as
		/// zero. TransferQuantity and Amount start as null instead.
		/// </summary>
		private decimal _Quantity;

		private decimal? _Amount;

		private decimal? _TransferQuantity;

		private string _Type;

		private string _Memo;

		private string _CreatePerson;

		/// <summary>
		/// Both CreateDateTime and MTIME start at DateTime.MinValue, which lies below the range of
		/// the SQL DateTime type. Both must be set before the row is inserted.
		/// </summary>
		private System.DateTime _CreateDateTime;

		private string _TransferID;

		private string _TransferDetailID;

		private string _ExtensionID;

		private string _MUSER;

		private string _MUSERName;

		private System.DateTime _MTIME;

		private string _WorkPoint;

		private string _EATTRIBUTE1;

		/// <summary>
		/// OrderType and the fields after it map to short columns. OrderType holds at most 2
		/// characters, StockIndicator and ReceiveStock 1, IsSerialNumber 4, ReceiveInvCode 18, and
		/// the descriptions 40. The setters do not check length.
		/// </summary>
		private string _OrderType;

		private string _TypeDescribe;

		private string _Remarks;

		private string _PersonNumber;

		private string _InvDescribe;

		private string _Unit;

		private string _StockIndicator;

		private string _ReceiveInvCode;

		private string _ReceiveInvDescribe;

		private string _ReceiveStock;

		private string _ReceiveSales;

		private string _ReceiveSequence;

		private string _Remark2;

		private string _IsSerialNumber;

		private string _SAPSequence;

		/// <summary>
		/// A single shared args object with an empty property name is used for every
		/// PropertyChanging event, so raising the event allocates nothing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		#region Extensibility Method Definitions
		/// <summary>
		/// Hooks for the other part of the partial class. Any hook left without a body there is
		/// dropped together with its calls. A Changing hook sees the new value before the field
		/// changes and can throw to abort the whole assignment, with no events raised.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnTransferNOChanging(string value);
		partial void OnTransferNOChanged();
		partial void OnSequenceChanging(string value);
		partial void OnSequenceChanged();
		partial void OnFromWarehouseCodeChanging(string value);
		partial void OnFromWarehouseCodeChanged();
		partial void OnFromLocationCodeChanging(string value);
		partial void OnFromLocationCodeChanged();
		partial void OnToWarehouseCodeChanging(string value);
		partial void OnToWarehouseCodeChanged();
		partial void OnToLocationCodeChanging(string value);
		partial void OnToLocationCodeChanged();
		partial void OnStatusChanging(string value);
		partial void OnStatusChanged();
		partial void OnInvCodeChanging(string value);
		partial void OnInvCodeChanged();
		partial void OnQuantityChanging(decimal value);
		partial void OnQuantityChanged();
		partial void OnAmountChanging(decimal? value);
		partial void OnAmountChanged();
		partial void OnTransferQuantityChanging(decimal? value);
		partial void OnTransferQuantityChanged();
		partial void OnTypeChanging(string value);
		partial void OnTypeChanged();
		partial void OnMemoChanging(string value);
		partial void OnMemoChanged();
		partial void OnCreatePersonChanging(string value);
		partial void OnCreatePersonChanged();
		partial void OnCreateDateTimeChanging(System.DateTime value);
		partial void OnCreateDateTimeChanged();
		partial void OnTransferIDChanging(string value);
		partial void OnTransferIDChanged();
		partial void OnTransferDetailIDChanging(string value);
		partial void OnTransferDetailIDChanged();
		partial void OnExtensionIDChanging(string value);
		partial void OnExtensionIDChanged();
		partial void OnMUSERChanging(string value);
		partial void OnMUSERChanged();
		partial void OnMUSERNameChanging(string value);
		partial void OnMUSERNameChanged();
		partial void OnMTIMEChanging(System.DateTime value);
		partial void OnMTIMEChanged();
		partial void OnWorkPointChanging(string value);
		partial void OnWorkPointChanged();
		partial void OnEATTRIBUTE1Changing(string value);
		partial void OnEATTRIBUTE1Changed();
		partial void OnOrderTypeChanging(string value);
		partial void OnOrderTypeChanged();
		partial void OnTypeDescribeChanging(string value);
		partial void OnTypeDescribeChanged();
		partial void OnRemarksChanging(string value);
		partial void OnRemarksChanged();
		partial void OnPersonNumberChanging(string value);
		partial void OnPersonNumberChanged();
		partial void OnInvDescribeChanging(string value);
		partial void OnInvDescribeChanged();
		partial void OnUnitChanging(string value);
		partial void OnUnitChanged();
		partial void OnStockIndicatorChanging(string value);
		partial void OnStockIndicatorChanged();
		partial void OnReceiveInvCodeChanging(string value);
		partial void OnReceiveInvCodeChanged();
		partial void OnReceiveInvDescribeChanging(string value);
		partial void OnReceiveInvDescribeChanged();
		partial void OnReceiveStockChanging(string value);
		partial void OnReceiveStockChanged();
		partial void OnReceiveSalesChanging(string value);
		partial void OnReceiveSalesChanged();
		partial void OnReceiveSequenceChanging(string value);
		partial void OnReceiveSequenceChanged();
		partial void OnRemark2Changing(string value);
		partial void OnRemark2Changed();
		partial void OnIsSerialNumberChanging(string value);
		partial void OnIsSerialNumberChanged();
		partial void OnSAPSequenceChanging(string value);
		partial void OnSAPSequenceChanged();
		#endregion

		/// <summary>
		/// LINQ to SQL uses this constructor for loaded rows too, so OnCreated runs for every
		/// instance, before the fields are filled by materialization.
		/// </summary>
		public LANTAVIATransfer()
		{
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			// The ID is the identity LINQ to SQL uses to map rows to cached objects, and it
			// refuses a changed identity on a tracked entity. ID must be assigned before the
			// entity is attached or inserted.
			set
			{
				// An ordinal string comparison decides whether anything happens. For example,
				// assigning "T1" over "T1" does nothing, while "t1" over "T1" counts as a change.
				if ((this._ID != value))
				{
					// This order is shared by every setter. The hook can veto first.
					// PropertyChanging then lets the tracker record the old value, the field is
					// replaced, and PropertyChanged and the Changed hook see the new value.
					// Storing before PropertyChanging would leave the tracker with the new value
					// as the original.
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransferNO", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string TransferNO
		{
			get
			{
				return this._TransferNO;
			}
			set
			{
				if ((this._TransferNO != value))
				{
					this.OnTransferNOChanging(value);
					this.SendPropertyChanging();
					this._TransferNO = value;
					this.SendPropertyChanged("TransferNO");
					this.OnTransferNOChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sequence", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnSequenceChanging(value);
					this.SendPropertyChanging();
					this._Sequence = value;
					this.SendPropertyChanged("Sequence");
					this.OnSequenceChanged();
				}
			}
		}

		/// <summary>
		/// The setter accepts null even though the column is NOT NULL. The null is only refused
		/// when the row reaches the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FromWarehouseCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnFromWarehouseCodeChanging(value);
					this.SendPropertyChanging();
					this._FromWarehouseCode = value;
					this.SendPropertyChanged("FromWarehouseCode");
					this.OnFromWarehouseCodeChanged();
				}
			}
		}

		/// <summary>
		/// The location code is nullable in the column, so null here is a valid saved value, unlike
		/// the two warehouse codes.
		/// </summary>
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
					this.OnFromLocationCodeChanging(value);
					this.SendPropertyChanging();
					this._FromLocationCode = value;
					this.SendPropertyChanged("FromLocationCode");
					this.OnFromLocationCodeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ToWarehouseCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnToWarehouseCodeChanging(value);
					this.SendPropertyChanging();
					this._ToWarehouseCode = value;
					this.SendPropertyChanged("ToWarehouseCode");
					this.OnToWarehouseCodeChanged();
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
					this.OnToLocationCodeChanging(value);
					this.SendPropertyChanging();
					this._ToLocationCode = value;
					this.SendPropertyChanged("ToLocationCode");
					this.OnToLocationCodeChanged();
				}
			}
		}

		/// <summary>
		/// Status is a free string capped at 50 characters. The setter does not restrict which
		/// values it may hold.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnStatusChanging(value);
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
					this.OnStatusChanged();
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
					this.OnInvCodeChanging(value);
					this.SendPropertyChanging();
					this._InvCode = value;
					this.SendPropertyChanged("InvCode");
					this.OnInvCodeChanged();
				}
			}
		}

		/// <summary>
		/// Decimal(18,6) keeps 6 digits after the point and 12 before it. For example,
		/// 123456789012.5 fits, while 1234567890123 has 13 integer digits and does not.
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
				// Decimal equality ignores trailing zeros. For example, replacing 10.5 with 10.50
				// counts as no change, so no event fires and the row is not marked dirty.
				if ((this._Quantity != value))
				{
					this.OnQuantityChanging(value);
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
					this.OnQuantityChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Amount", DbType="Decimal(18,6)")]
		public decimal? Amount
		{
			get
			{
				return this._Amount;
			}
			set
			{
				if ((this._Amount != value))
				{
					this.OnAmountChanging(value);
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
					this.OnAmountChanged();
				}
			}
		}

		/// <summary>
		/// This nullable column has the same precision as Quantity. Null and 0 compare as
		/// different, so setting 0 over null raises both events, while null over null raises none.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransferQuantity", DbType="Decimal(18,6)")]
		public decimal? TransferQuantity
		{
			get
			{
				return this._TransferQuantity;
			}
			set
			{
				if ((this._TransferQuantity != value))
				{
					this.OnTransferQuantityChanging(value);
					this.SendPropertyChanging();
					this._TransferQuantity = value;
					this.SendPropertyChanged("TransferQuantity");
					this.OnTransferQuantityChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="NVarChar(50)")]
		public string Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this.OnTypeChanging(value);
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
					this.OnTypeChanged();
				}
			}
		}

		/// <summary>
		/// Memo allows up to 1000 characters, much wider than the 40-character Remarks and Remark2
		/// columns.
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
					this.OnMemoChanging(value);
					this.SendPropertyChanging();
					this._Memo = value;
					this.SendPropertyChanged("Memo");
					this.OnMemoChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatePerson", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnCreatePersonChanging(value);
					this.SendPropertyChanging();
					this._CreatePerson = value;
					this.SendPropertyChanged("CreatePerson");
					this.OnCreatePersonChanged();
				}
			}
		}

		/// <summary>
		/// Like MTIME, this column is NOT NULL. Because DateTime cannot be null, an unset value
		/// reaches the database as DateTime.MinValue instead of null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateDateTime", DbType="DateTime NOT NULL")]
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
					this.OnCreateDateTimeChanging(value);
					this.SendPropertyChanging();
					this._CreateDateTime = value;
					this.SendPropertyChanged("CreateDateTime");
					this.OnCreateDateTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransferID", DbType="NVarChar(50)")]
		public string TransferID
		{
			get
			{
				return this._TransferID;
			}
			set
			{
				if ((this._TransferID != value))
				{
					this.OnTransferIDChanging(value);
					this.SendPropertyChanging();
					this._TransferID = value;
					this.SendPropertyChanged("TransferID");
					this.OnTransferIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransferDetailID", DbType="NVarChar(50)")]
		public string TransferDetailID
		{
			get
			{
				return this._TransferDetailID;
			}
			set
			{
				if ((this._TransferDetailID != value))
				{
					this.OnTransferDetailIDChanging(value);
					this.SendPropertyChanging();
					this._TransferDetailID = value;
					this.SendPropertyChanged("TransferDetailID");
					this.OnTransferDetailIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExtensionID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnExtensionIDChanging(value);
					this.SendPropertyChanging();
					this._ExtensionID = value;
					this.SendPropertyChanged("ExtensionID");
					this.OnExtensionIDChanged();
				}
			}
		}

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
					this.OnMUSERChanging(value);
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
					this.OnMUSERChanged();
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
					this.OnMUSERNameChanging(value);
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
					this.OnMUSERNameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime NOT NULL")]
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
					this.OnMTIMEChanging(value);
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
					this.OnMTIMEChanged();
				}
			}
		}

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
					this.OnWorkPointChanging(value);
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
					this.OnWorkPointChanged();
				}
			}
		}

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
					this.OnEATTRIBUTE1Changing(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
					this.OnEATTRIBUTE1Changed();
				}
			}
		}

		/// <summary>
		/// The column holds at most 2 characters. For example, a 3-character value passes this
		/// setter and fails only when saved.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderType", DbType="NVarChar(2)")]
		public string OrderType
		{
			get
			{
				return this._OrderType;
			}
			set
			{
				if ((this._OrderType != value))
				{
					this.OnOrderTypeChanging(value);
					this.SendPropertyChanging();
					this._OrderType = value;
					this.SendPropertyChanged("OrderType");
					this.OnOrderTypeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TypeDescribe", DbType="NVarChar(20)")]
		public string TypeDescribe
		{
			get
			{
				return this._TypeDescribe;
			}
			set
			{
				if ((this._TypeDescribe != value))
				{
					this.OnTypeDescribeChanging(value);
					this.SendPropertyChanging();
					this._TypeDescribe = value;
					this.SendPropertyChanged("TypeDescribe");
					this.OnTypeDescribeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Remarks", DbType="NVarChar(40)")]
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
					this.OnRemarksChanging(value);
					this.SendPropertyChanging();
					this._Remarks = value;
					this.SendPropertyChanged("Remarks");
					this.OnRemarksChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PersonNumber", DbType="NVarChar(10)")]
		public string PersonNumber
		{
			get
			{
				return this._PersonNumber;
			}
			set
			{
				if ((this._PersonNumber != value))
				{
					this.OnPersonNumberChanging(value);
					this.SendPropertyChanging();
					this._PersonNumber = value;
					this.SendPropertyChanged("PersonNumber");
					this.OnPersonNumberChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvDescribe", DbType="NVarChar(40)")]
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
					this.OnInvDescribeChanging(value);
					this.SendPropertyChanging();
					this._InvDescribe = value;
					this.SendPropertyChanged("InvDescribe");
					this.OnInvDescribeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Unit", DbType="NVarChar(10)")]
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
					this.OnUnitChanging(value);
					this.SendPropertyChanging();
					this._Unit = value;
					this.SendPropertyChanged("Unit");
					this.OnUnitChanged();
				}
			}
		}

		/// <summary>
		/// This is a single-character column, as is ReceiveStock. Any longer string does not fit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StockIndicator", DbType="NVarChar(1)")]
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
					this.OnStockIndicatorChanging(value);
					this.SendPropertyChanging();
					this._StockIndicator = value;
					this.SendPropertyChanged("StockIndicator");
					this.OnStockIndicatorChanged();
				}
			}
		}

		/// <summary>
		/// The column allows 18 characters, narrower than the 50-character InvCode. A code that
		/// fits InvCode may still be too long for ReceiveInvCode.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiveInvCode", DbType="NVarChar(18)")]
		public string ReceiveInvCode
		{
			get
			{
				return this._ReceiveInvCode;
			}
			set
			{
				if ((this._ReceiveInvCode != value))
				{
					this.OnReceiveInvCodeChanging(value);
					this.SendPropertyChanging();
					this._ReceiveInvCode = value;
					this.SendPropertyChanged("ReceiveInvCode");
					this.OnReceiveInvCodeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiveInvDescribe", DbType="NVarChar(40)")]
		public string ReceiveInvDescribe
		{
			get
			{
				return this._ReceiveInvDescribe;
			}
			set
			{
				if ((this._ReceiveInvDescribe != value))
				{
					this.OnReceiveInvDescribeChanging(value);
					this.SendPropertyChanging();
					this._ReceiveInvDescribe = value;
					this.SendPropertyChanged("ReceiveInvDescribe");
					this.OnReceiveInvDescribeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiveStock", DbType="NVarChar(1)")]
		public string ReceiveStock
		{
			get
			{
				return this._ReceiveStock;
			}
			set
			{
				if ((this._ReceiveStock != value))
				{
					this.OnReceiveStockChanging(value);
					this.SendPropertyChanging();
					this._ReceiveStock = value;
					this.SendPropertyChanged("ReceiveStock");
					this.OnReceiveStockChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiveSales", DbType="NVarChar(10)")]
		public string ReceiveSales
		{
			get
			{
				return this._ReceiveSales;
			}
			set
			{
				if ((this._ReceiveSales != value))
				{
					this.OnReceiveSalesChanging(value);
					this.SendPropertyChanging();
					this._ReceiveSales = value;
					this.SendPropertyChanged("ReceiveSales");
					this.OnReceiveSalesChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiveSequence", DbType="NVarChar(10)")]
		public string ReceiveSequence
		{
			get
			{
				return this._ReceiveSequence;
			}
			set
			{
				if ((this._ReceiveSequence != value))
				{
					this.OnReceiveSequenceChanging(value);
					this.SendPropertyChanging();
					this._ReceiveSequence = value;
					this.SendPropertyChanged("ReceiveSequence");
					this.OnReceiveSequenceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Remark2", DbType="NVarChar(40)")]
		public string Remark2
		{
			get
			{
				return this._Remark2;
			}
			set
			{
				if ((this._Remark2 != value))
				{
					this.OnRemark2Changing(value);
					this.SendPropertyChanging();
					this._Remark2 = value;
					this.SendPropertyChanged("Remark2");
					this.OnRemark2Changed();
				}
			}
		}

		/// <summary>
		/// The value is stored as text of up to 4 characters, not as a bit column. Callers compare
		/// it as a string.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSerialNumber", DbType="NVarChar(4)")]
		public string IsSerialNumber
		{
			get
			{
				return this._IsSerialNumber;
			}
			set
			{
				if ((this._IsSerialNumber != value))
				{
					this.OnIsSerialNumberChanging(value);
					this.SendPropertyChanging();
					this._IsSerialNumber = value;
					this.SendPropertyChanged("IsSerialNumber");
					this.OnIsSerialNumberChanged();
				}
			}
		}

		/// <summary>
		/// This is a non-Unicode VarChar column, unlike its NVarChar neighbours. Characters outside
		/// the database code page are not stored as given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SAPSequence", DbType="VarChar(50)")]
		public string SAPSequence
		{
			get
			{
				return this._SAPSequence;
			}
			set
			{
				if ((this._SAPSequence != value))
				{
					this.OnSAPSequenceChanging(value);
					this.SendPropertyChanging();
					this._SAPSequence = value;
					this.SendPropertyChanged("SAPSequence");
					this.OnSAPSequenceChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before every tracked assignment, with an empty property name. Listeners learn
		/// that the entity is about to change but not which member. When there are no subscribers,
		/// nothing happens.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after the field is stored, with a new args object naming the property, so
		/// subscribers can re-read the one value that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
