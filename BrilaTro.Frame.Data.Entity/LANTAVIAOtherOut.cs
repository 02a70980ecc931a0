/*
 * Maps each row of the dbo.LANTAVIAOtherOut table to one LINQ to SQL entity object, with one property
 * per column and a private backing field behind each. Every setter follows the same order: it does
 * nothing if the new value equals the current one, then calls the matching partial On...Changing
 * hook, raises PropertyChanging, stores the field, raises PropertyChanged with the property name
 * and finally calls the On...Changed hook. A DataContext that tracks changes listens to
 * PropertyChanging, so the event must fire before the field is overwritten. When rows are loaded,
 * the Storage names on the column attributes let LINQ to SQL fill the backing fields directly, so
 * no hook or event runs then.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAOtherOut")]
	public partial class LANTAVIAOtherOut : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance is reused for every PropertyChanging notification because it carries
		/// an empty property name. Listeners learn only that this object is about to change, not
		/// which column.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Each backing field is named by the Storage argument of its ColumnAttribute. Renaming a
		/// field without updating that string breaks the mapping at run time.
		/// </summary>
		private string _ID;
		
		private string _OutCode;
		
		private string _WHCode;
		
		private string _Sequence;
		
		private string _InvCode;
		
		/// <summary>
		/// Value-type fields such as this one start at zero, or at DateTime.MinValue for the dates,
		/// on a new object. The string fields start as null.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _OutQuantity;
		
		private string _Status;

		private string _CreatePerson;
		
		private System.DateTime _CreateDateTime;
		
		private string _OutID;
		
		private string _OutDetailID;
		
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
		/// Each hook is a partial method declaration. When no other part of this partial class
		/// supplies a body, the language drops the call and the evaluation of its arguments, so an
		/// unimplemented hook costs nothing.
		/// </summary>
		partial void OnCreated();
		/// <summary>
		/// A Changing hook receives the incoming value while the field still holds the old one. An
		/// implementation can compare the two, or throw to stop the assignment before any event
		/// fires.
		/// </summary>
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnOutCodeChanging(string value);
		partial void OnOutCodeChanged();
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
		partial void OnOutQuantityChanging(System.Nullable<decimal> value);
		partial void OnOutQuantityChanged();
		partial void OnStatusChanging(string value);
		partial void OnStatusChanged();
		partial void OnCreatePersonChanging(string value);
		partial void OnCreatePersonChanged();
		partial void OnCreateDateTimeChanging(System.DateTime value);
		partial void OnCreateDateTimeChanged();
		partial void OnOutIDChanging(string value);
		partial void OnOutIDChanged();
		partial void OnOutDetailIDChanging(string value);
		partial void OnOutDetailIDChanged();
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
		/// This constructor only runs the OnCreated hook. LINQ to SQL also uses the parameterless
		/// constructor when it builds objects from query results, so code in OnCreated runs for
		/// loaded rows as well as new ones, before any field is filled.
		/// </summary>
		public LANTAVIAOtherOut()
		{
			OnCreated();
		}
		
		/// <summary>
		/// ID is the only primary-key column. LINQ to SQL uses it to find this object's row for
		/// updates and deletes, and to match loaded rows to objects already held by the same
		/// DataContext.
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
				// Strings are compared by value, so assigning an equal string raises nothing. Null
				// and the empty string are unequal, so switching between them counts as a change.
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					// This is raised before the assignment so that a tracking DataContext can copy
					// the original values first. If it ran after the assignment, the tracker would
					// copy the already-changed value as the original.
					this.SendPropertyChanging();
					this._ID = value;
					// The name passed must match the property name exactly, because listeners use
					// it to decide which value to refresh.
					this.SendPropertyChanged("ID");
					// The hook runs last, after listeners have seen the new value, so code in
					// OnIDChanged reads the updated field.
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// The column is NVarChar(50) NOT NULL, but the setter accepts null and strings of any
		/// length. Those limits are enforced only when the row is written to the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string OutCode
		{
			get
			{
				return this._OutCode;
			}
			set
			{
				if ((this._OutCode != value))
				{
					this.OnOutCodeChanging(value);
					this.SendPropertyChanging();
					this._OutCode = value;
					this.SendPropertyChanged("OutCode");
					this.OnOutCodeChanged();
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
		/// Quantity is non-nullable and mapped to Decimal(18,3), and a new object holds 0 until it
		/// is assigned. The inequality test uses decimal equality, so 5m and 5.000m are equal and
		/// swapping one for the other raises no events.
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
		/// The lifted nullable comparison treats null as unequal to every number. Changing Amount
		/// from null to 0 therefore fires both events, while setting null again over null fires
		/// none.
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
		/// The column keeps two decimal places, while Quantity keeps three. A value such as 1.125
		/// fits Quantity but has one more digit than this column stores.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutQuantity", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> OutQuantity
		{
			get
			{
				return this._OutQuantity;
			}
			set
			{
				if ((this._OutQuantity != value))
				{
					this.OnOutQuantityChanging(value);
					this.SendPropertyChanging();
					this._OutQuantity = value;
					this.SendPropertyChanged("OutQuantity");
					this.OnOutQuantityChanged();
				}
			}
		}
		
		/// <summary>
		/// Status is at most ten characters in the table and NOT NULL. The setter checks neither
		/// rule.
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
		/// A new object holds DateTime.MinValue here, which is earlier than the first date the SQL
		/// DateTime type can store, so this property must be set before the row is inserted.
		/// DateTime equality compares ticks only, so changing only the Kind raises nothing.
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
		/// Unlike OutCode, this column allows null, so an unset value is stored as NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutID", DbType="NVarChar(50)")]
		public string OutID
		{
			get
			{
				return this._OutID;
			}
			set
			{
				if ((this._OutID != value))
				{
					this.OnOutIDChanging(value);
					this.SendPropertyChanging();
					this._OutID = value;
					this.SendPropertyChanged("OutID");
					this.OnOutIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutDetailID", DbType="NVarChar(50)")]
		public string OutDetailID
		{
			get
			{
				return this._OutDetailID;
			}
			set
			{
				if ((this._OutDetailID != value))
				{
					this.OnOutDetailIDChanging(value);
					this.SendPropertyChanging();
					this._OutDetailID = value;
					this.SendPropertyChanged("OutDetailID");
					this.OnOutDetailIDChanged();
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
		/// ExtensionID is NOT NULL even though the two Transfer columns above it allow null.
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
		/// MUSER, MUSERName and MTIME are all NOT NULL, and nothing in this class fills them. The
		/// caller must assign all three before an insert.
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
		/// As with CreateDateTime, the default DateTime.MinValue is outside the SQL DateTime range,
		/// so MTIME must be set before an insert.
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
		/// WorkPoint is NOT NULL, like the code columns near the top of the class.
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
		/// The OrderType column is only two characters wide.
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
		/// TypeDescribe holds at most twenty characters.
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
		/// Remarks is limited to forty characters, and longer text is not cut short here.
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
		/// InvDescribe is limited to eighteen characters.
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
		/// The StockIndicator column holds a single character, or NULL.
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
		/// Although its name reads like a flag, IsSerialNumber is mapped as a string of up to four
		/// characters, not as a bool.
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
		/// SAPSequence is the only VarChar column here; all other text columns are NVarChar.
		/// Characters outside the database's code page may not be stored as entered.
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
        /// A tracking DataContext subscribes to this event through INotifyPropertyChanging. Each
        /// notification arrives before a field is overwritten.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// This event is raised after each real change, with the property name. An assignment that
        /// leaves the value unchanged never raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The method is virtual, so a derived class can intercept notifications. Setters call it
        /// with no arguments, so an override cannot tell which property is changing.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // When no handler is attached, as for an object nobody has subscribed to, the
            // notification is skipped.
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // New arguments are built on every call because each one carries a different
                // property name.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
