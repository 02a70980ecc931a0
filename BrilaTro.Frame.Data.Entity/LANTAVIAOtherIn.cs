/*
 * Maps each row of the dbo.LANTAVIAOtherIn table to one LINQ to SQL entity object, with the same column
 * layout and setter pattern as LANTAVIAOtherOut except for the In-named columns InCode, InQuantity,
 * InID and InDetailID. A property assignment that changes the value runs the partial Changing
 * hook, then the PropertyChanging event, then the field write, then PropertyChanged and last the
 * partial Changed hook. Equal values end the setter at once, so no hook or event fires. Rows read
 * from the database bypass the setters, because the Storage names let LINQ to SQL write the
 * backing fields directly.
 */
#pragma warning disable 1591

namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAOtherIn")]
	public partial class LANTAVIAOtherIn : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// PropertyChanging always gets this one object with an empty name, since the args hold no
		/// data specific to a property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// The Storage strings in the column attributes refer to these field names, so renaming a
		/// field requires the same rename in its attribute.
		/// </summary>
		private string _ID;
		
		private string _InCode;
		
		private string _WHCode;
		
		private string _Sequence;
		
		private string _InvCode;
		
		/// <summary>
		/// A new object starts with 0 here, and the two DateTime fields start at DateTime.MinValue.
		/// Text fields start as null.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _InQuantity;
		
		private string _Status;

		private string _CreatePerson;
		
		private System.DateTime _CreateDateTime;
		
		private string _InID;
		
		private string _InDetailID;
		
		private string _TransferID;
		
		private string _TransferDetailID;
		
		private string _ExtensionID;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _OrderType;
		
		private string _TypeDescribe;
		
		private string _CostCenter;
		
		private string _Remarks;
		
		private string _PersonNumber;
		
		private string _InvDescribe;
		
		private string _Unit;
		
		private string _StockIndicator;
		
		private string _IsSerialNumber;
		
		private string _SAPSequence;

		#region Extensibility Method Definitions
		/// <summary>
		/// Partial hooks with no implementing body elsewhere in the partial class are removed
		/// together with their call sites and argument evaluation, so they add no cost.
		/// </summary>
		partial void OnCreated();
		/// <summary>
		/// The Changing hook sees the proposed value before the field changes. Throwing from it
		/// aborts the assignment, and no event is raised.
		/// </summary>
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnInCodeChanging(string value);
		partial void OnInCodeChanged();
		partial void OnWHCodeChanging(string value);
		partial void OnWHCodeChanged();
		partial void OnSequenceChanging(string value);
		partial void OnSequenceChanged();
		partial void OnInvCodeChanging(string value);
		partial void OnInvCodeChanged();
		partial void OnQuantityChanging(decimal value);
		partial void OnQuantityChanged();
		partial void OnAmountChanging(System.Nullable<decimal> value);
		partial void OnAmountChanged();
		partial void OnInQuantityChanging(System.Nullable<decimal> value);
		partial void OnInQuantityChanged();
		partial void OnStatusChanging(string value);
		partial void OnStatusChanged();
		partial void OnCreatePersonChanging(string value);
		partial void OnCreatePersonChanged();
		partial void OnCreateDateTimeChanging(System.DateTime value);
		partial void OnCreateDateTimeChanged();
		partial void OnInIDChanging(string value);
		partial void OnInIDChanged();
		partial void OnInDetailIDChanging(string value);
		partial void OnInDetailIDChanged();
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
		partial void OnCostCenterChanging(string value);
		partial void OnCostCenterChanged();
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
		partial void OnIsSerialNumberChanging(string value);
		partial void OnIsSerialNumberChanged();
		partial void OnSAPSequenceChanging(string value);
		partial void OnSAPSequenceChanged();
		#endregion
		
		/// <summary>
		/// The constructor's only work is the OnCreated hook. LINQ to SQL calls this constructor
		/// for materialised rows too, so OnCreated runs before their fields are loaded.
		/// </summary>
		public LANTAVIAOtherIn()
		{
			OnCreated();
		}
		
		/// <summary>
		/// As the primary key, ID is how LINQ to SQL locates the row on update or delete. It also
		/// lets a DataContext recognise a row it has already loaded.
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
				// The comparison is by string value. Assigning an equal string is a no-op, but
				// null versus the empty string is treated as a change.
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					// This notification must come before the write so that change tracking can
					// snapshot the original state. After the write, the snapshot would already
					// hold the new value.
					this.SendPropertyChanging();
					this._ID = value;
					// Listeners match this string against property names, so it has to equal the
					// property name exactly.
					this.SendPropertyChanged("ID");
					// The Changed hook runs after both events, so it always observes the stored
					// new value.
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// InCode is NVarChar(50) NOT NULL in the table. Null or overlong strings are accepted here
		/// and fail only when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string InCode
		{
			get
			{
				return this._InCode;
			}
			set
			{
				if ((this._InCode != value))
				{
					this.OnInCodeChanging(value);
					this.SendPropertyChanging();
					this._InCode = value;
					this.SendPropertyChanged("InCode");
					this.OnInCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.OnWHCodeChanging(value);
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
					this.OnWHCodeChanged();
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
		/// Quantity is Decimal(18,3) NOT NULL. Decimal equality ignores trailing zeros, so
		/// replacing 2m with 2.00m raises no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(18,3) NOT NULL")]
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
					this.OnQuantityChanging(value);
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
					this.OnQuantityChanged();
				}
			}
		}
		
		/// <summary>
		/// Null compares unequal to any decimal, so a change from null to 0 is reported, while
		/// assigning null to a null Amount is not.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Amount", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> Amount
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
		/// InQuantity is stored with two decimal places, one fewer than Quantity, so 3.125 fits
		/// Quantity but not this column's scale.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InQuantity", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> InQuantity
		{
			get
			{
				return this._InQuantity;
			}
			set
			{
				if ((this._InQuantity != value))
				{
					this.OnInQuantityChanging(value);
					this.SendPropertyChanging();
					this._InQuantity = value;
					this.SendPropertyChanged("InQuantity");
					this.OnInQuantityChanged();
				}
			}
		}
		
		/// <summary>
		/// Status allows up to ten characters and must not be null when the row is written.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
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
		/// A new object's DateTime.MinValue is below the lowest date the SQL DateTime type accepts,
		/// so CreateDateTime must be set before insert. Equality ignores DateTime.Kind.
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
		
		/// <summary>
		/// InID allows NULL, unlike InCode, so leaving it unset stores NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InID", DbType="NVarChar(50)")]
		public string InID
		{
			get
			{
				return this._InID;
			}
			set
			{
				if ((this._InID != value))
				{
					this.OnInIDChanging(value);
					this.SendPropertyChanging();
					this._InID = value;
					this.SendPropertyChanged("InID");
					this.OnInIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InDetailID", DbType="NVarChar(50)")]
		public string InDetailID
		{
			get
			{
				return this._InDetailID;
			}
			set
			{
				if ((this._InDetailID != value))
				{
					this.OnInDetailIDChanging(value);
					this.SendPropertyChanging();
					this._InDetailID = value;
					this.SendPropertyChanged("InDetailID");
					this.OnInDetailIDChanged();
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
		
		/// <summary>
		/// ExtensionID is NOT NULL, whereas TransferID and TransferDetailID above it may be null.
		/// </summary>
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
		
		/// <summary>
		/// MUSER, MUSERName and MTIME are NOT NULL and are not filled anywhere in this class. The
		/// caller supplies them.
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
		
		/// <summary>
		/// MTIME defaults to DateTime.MinValue, outside the SQL DateTime range, so it needs a real
		/// value before an insert.
		/// </summary>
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
		
		/// <summary>
		/// WorkPoint is a required column, like InCode and WHCode.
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
		/// The OrderType column is two characters wide.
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
		
		/// <summary>
		/// TypeDescribe is limited to twenty characters.
		/// </summary>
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CostCenter", DbType="NVarChar(10)")]
		public string CostCenter
		{
			get
			{
				return this._CostCenter;
			}
			set
			{
				if ((this._CostCenter != value))
				{
					this.OnCostCenterChanging(value);
					this.SendPropertyChanging();
					this._CostCenter = value;
					this.SendPropertyChanged("CostCenter");
					this.OnCostCenterChanged();
				}
			}
		}
		
		/// <summary>
		/// Remarks holds at most forty characters. No trimming happens in the setter.
		/// </summary>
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
		
		/// <summary>
		/// InvDescribe holds at most eighteen characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvDescribe", DbType="NVarChar(18)")]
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
		/// StockIndicator is a single-character column that may be NULL.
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
		/// IsSerialNumber is mapped as a string of up to four characters rather than a boolean.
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
		/// Only this column is VarChar rather than NVarChar, so text outside the database code page
		/// may not be kept as entered.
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
        #region 属性及事件

        /// <summary>
        /// A tracking DataContext attaches here. Every notification arrives while the old value is
        /// still in place.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// This event fires only for real changes and names the property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overridable by a subclass. The setters pass no name, so the override cannot see which
        /// property triggered it.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // The notification is skipped entirely while no handler is attached.
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // A new args object is created each time because the property name differs between
                // calls.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
