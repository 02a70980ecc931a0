/*
 * Holds one material requisition row as a LINQ to SQL entity mapped to dbo.ICSMOApply, with one
 * private field and one public property per column. Every setter follows the same sequence:
 * compare the new value with the stored one, raise PropertyChanging, assign, then raise
 * PropertyChanged with the property's name. A tracking DataContext can therefore capture the
 * original values before they are overwritten, and later build an UPDATE from the changed columns.
 * The two protected Send methods are the only places the events are raised, and every setter goes
 * through them. Links to other records, such as ApplyID and ApplyDetailID, are plain strings with
 * no association mapping.
 */
namespace BrilaTro.Frame.Data.Entity {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	
	/// <summary>
	/// The table name must match the database table. Implementing both change interfaces lets LINQ
	/// to SQL copy an object's original values only when it first changes, rather than snapshotting
	/// every loaded object up front.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSMOApply")]
	public class ICSMOApply : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Each column attribute names its backing field as Storage, so LINQ to SQL writes these
		/// fields directly when it loads rows. Loading therefore raises no change events; only
		/// assignments through the properties do.
		/// </summary>
		private string _ID;
		private string _ApplyCode;
		private string _Sequence;
		private string _SourceCode;
		private string _SourceSequence;
		private string _InvCode;
		/// <summary>
		/// Quantity is a plain decimal and starts at 0 on a new object. Amount and IssueQuantity
		/// below are nullable and start as null, matching the NOT NULL and nullable columns.
		/// </summary>
		private decimal _Quantity;
		private System.Nullable<decimal> _Amount;	
		private System.Nullable<decimal> _IssueQuantity;
		private string _WHCode;
		private string _Type;
		private string _Status;
		private string _CreatePerson;
		/// <summary>
		/// A new object leaves CreateDateTime and MTIME at DateTime.MinValue, which is earlier than
		/// SQL Server's datetime type can store, so both must be set before the row is inserted.
		/// </summary>
		private System.DateTime _CreateDateTime;
		private string _ApplyID;
		private string _ApplyDetailID;
		private string _ExtensionID;
		private string _MUSER;
		private string _MUSERName;
		private System.DateTime _MTIME;
		private string _WorkPoint;
		private string _EATTRIBUTE;
		private string _OrderNumber;
		private System.Nullable<decimal> _Sets;
		private string _OrderInvCode;
		private string _OrderInvDescribe;
		private string _BillType;
		private string _Remarks;
		private string _Desks;
		private string _DispatchNumber;
		private string _DispatcherName;
		private string _ReceiverNumber;
		private string _ReceiverName;
		private string _Urgency;
		private string _NeedDate;
		private string _NeedTime;
		private string _RemarksTerm;
		private string _TextNumber;
		private string _InvDescribe;
		private string _Unit;
		private string _StockIndicator;
		private string _IsSerialNumber;
		private string _SAPSequence;
		private string _CustomerName;
		private string _Pagination;  
    
		/// <summary>
		/// The constructor sets nothing, and no property rejects or replaces null. Before insert,
		/// callers must assign every NOT NULL column: ID, ApplyCode, Sequence, InvCode, WHCode,
		/// Type, Status, CreatePerson, ApplyID, ApplyDetailID, ExtensionID, MUSER, MUSERName,
		/// WorkPoint and the two DateTime columns.
		/// </summary>
		public ICSMOApply()
		{
		}
		
		/// <summary>
		/// ID is the only primary key column, so LINQ to SQL identifies and updates this row by ID
		/// alone. LINQ to SQL does not allow the key of an object it is tracking to change, so
		/// assign ID before the object is attached or inserted.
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
				// String != compares contents, so assigning an equal string, or null over null,
				// raises no events and does not mark the object as changed.
				if ((this._ID != value))
				{
					// Changing is raised before the field is written so that a tracking
					// DataContext can still read the old value. Raised after the assignment, the
					// original would already be gone and the update could miss this column.
					this.SendPropertyChanging();
					this._ID = value;
					// The name passed must match the property exactly, because listeners such as
					// bindings use it to decide what to refresh.
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ApplyCode
		{
			get
			{
				return this._ApplyCode;
			}
			set
			{
				if ((this._ApplyCode != value))
				{
					this.SendPropertyChanging();
					this._ApplyCode = value;
					this.SendPropertyChanged("ApplyCode");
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
					this.SendPropertyChanging();
					this._Sequence = value;
					this.SendPropertyChanged("Sequence");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceCode", DbType="NVarChar(50)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceSequence", DbType="NVarChar(50)")]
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
		/// Decimal(18,6) holds up to 12 digits before the point and 6 after, for example
		/// 123456789012.123456. The setter does not check this range.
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
				// Decimal equality ignores trailing zeros, so setting 5.00 over 5.0 counts as no
				// change and raises no events.
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Amount", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> Amount
		{
			get
			{
				return this._Amount;
			}
			set
			{
				// The lifted != on Nullable<decimal> treats null and 0 as different. Clearing
				// Amount from 0 to null, or setting 0 over null, is a real change that raises both
				// events.
				if ((this._Amount != value))
				{
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
				}
			}
		}
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IssueQuantity", DbType="Decimal(18,6)")]
		public System.Nullable<decimal> IssueQuantity
		{
			get
			{
				return this._IssueQuantity;
			}
			set
			{
				if ((this._IssueQuantity != value))
				{
					this.SendPropertyChanging();
					this._IssueQuantity = value;
					this.SendPropertyChanged("IssueQuantity");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false tells LINQ to SQL the column never holds null, but the setter still
		/// accepts null. A missing value is therefore left for the database's NOT NULL constraint
		/// to reject on save.
		/// </summary>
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
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}
		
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
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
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
					this.SendPropertyChanging();
					this._CreatePerson = value;
					this.SendPropertyChanged("CreatePerson");
				}
			}
		}
		
		/// <summary>
		/// DateTime != compares ticks only, so a value that differs from the stored one in Kind but
		/// not in ticks raises no events.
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
					this.SendPropertyChanging();
					this._CreateDateTime = value;
					this.SendPropertyChanged("CreateDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ApplyID
		{
			get
			{
				return this._ApplyID;
			}
			set
			{
				if ((this._ApplyID != value))
				{
					this.SendPropertyChanging();
					this._ApplyID = value;
					this.SendPropertyChanged("ApplyID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyDetailID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ApplyDetailID
		{
			get
			{
				return this._ApplyDetailID;
			}
			set
			{
				if ((this._ApplyDetailID != value))
				{
					this.SendPropertyChanging();
					this._ApplyDetailID = value;
					this.SendPropertyChanged("ApplyDetailID");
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
					this.SendPropertyChanging();
					this._ExtensionID = value;
					this.SendPropertyChanged("ExtensionID");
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
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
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
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE", DbType="NVarChar(50)")]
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
		
		/// <summary>
		/// The OrderNumber column is only 12 characters wide. No length check is made here, so a
		/// longer value is left to the database to reject on save.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderNumber", DbType="NVarChar(12)")]
		public string OrderNumber
		{
			get
			{
				return this._OrderNumber;
			}
			set
			{
				if ((this._OrderNumber != value))
				{
					this.SendPropertyChanging();
					this._OrderNumber = value;
					this.SendPropertyChanged("OrderNumber");
				}
			}
		}
		
		/// <summary>
		/// Decimal(4,0) stores whole numbers of at most four digits, up to 9999 and down to -9999.
		/// The decimal property itself still accepts fractions such as 2.5.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sets", DbType="Decimal(4,0)")]
		public System.Nullable<decimal> Sets
		{
			get
			{
				return this._Sets;
			}
			set
			{
				if ((this._Sets != value))
				{
					this.SendPropertyChanging();
					this._Sets = value;
					this.SendPropertyChanged("Sets");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderInvCode", DbType="NVarChar(18)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OrderInvDescribe", DbType="NVarChar(40)")]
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
		
		/// <summary>
		/// BillType, like StockIndicator below, is a one-character column, so only single-character
		/// codes fit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BillType", DbType="NVarChar(1)")]
		public string BillType
		{
			get
			{
				return this._BillType;
			}
			set
			{
				if ((this._BillType != value))
				{
					this.SendPropertyChanging();
					this._BillType = value;
					this.SendPropertyChanged("BillType");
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
					this.SendPropertyChanging();
					this._Remarks = value;
					this.SendPropertyChanged("Remarks");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Desks", DbType="NVarChar(20)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DispatchNumber", DbType="NVarChar(20)")]
		public string DispatchNumber
		{
			get
			{
				return this._DispatchNumber;
			}
			set
			{
				if ((this._DispatchNumber != value))
				{
					this.SendPropertyChanging();
					this._DispatchNumber = value;
					this.SendPropertyChanged("DispatchNumber");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DispatcherName", DbType="NVarChar(20)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiverNumber", DbType="NVarChar(20)")]
		public string ReceiverNumber
		{
			get
			{
				return this._ReceiverNumber;
			}
			set
			{
				if ((this._ReceiverNumber != value))
				{
					this.SendPropertyChanging();
					this._ReceiverNumber = value;
					this.SendPropertyChanged("ReceiverNumber");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReceiverName", DbType="NVarChar(20)")]
		public string ReceiverName
		{
			get
			{
				return this._ReceiverName;
			}
			set
			{
				if ((this._ReceiverName != value))
				{
					this.SendPropertyChanging();
					this._ReceiverName = value;
					this.SendPropertyChanged("ReceiverName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Urgency", DbType="NVarChar(20)")]
		public string Urgency
		{
			get
			{
				return this._Urgency;
			}
			set
			{
				if ((this._Urgency != value))
				{
					this.SendPropertyChanging();
					this._Urgency = value;
					this.SendPropertyChanged("Urgency");
				}
			}
		}
		
		/// <summary>
		/// NeedDate and NeedTime are stored as text of up to 20 characters, not as date types. Any
		/// sorting or comparing of them is textual, and no format is enforced here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NeedDate", DbType="NVarChar(20)")]
		public string NeedDate
		{
			get
			{
				return this._NeedDate;
			}
			set
			{
				if ((this._NeedDate != value))
				{
					this.SendPropertyChanging();
					this._NeedDate = value;
					this.SendPropertyChanged("NeedDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NeedTime", DbType="NVarChar(20)")]
		public string NeedTime
		{
			get
			{
				return this._NeedTime;
			}
			set
			{
				if ((this._NeedTime != value))
				{
					this.SendPropertyChanging();
					this._NeedTime = value;
					this.SendPropertyChanged("NeedTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RemarksTerm", DbType="NVarChar(120)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TextNumber", DbType="NVarChar(7)")]
		public string TextNumber
		{
			get
			{
				return this._TextNumber;
			}
			set
			{
				if ((this._TextNumber != value))
				{
					this.SendPropertyChanging();
					this._TextNumber = value;
					this.SendPropertyChanged("TextNumber");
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
					this.SendPropertyChanging();
					this._InvDescribe = value;
					this.SendPropertyChanged("InvDescribe");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Unit", DbType="NVarChar(50)")]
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
					this.SendPropertyChanging();
					this._StockIndicator = value;
					this.SendPropertyChanged("StockIndicator");
				}
			}
		}

		/// <summary>
		/// IsSerialNumber is a string of up to four characters, not a bool, so callers compare it
		/// as text.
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
					this.SendPropertyChanging();
					this._IsSerialNumber = value;
					this.SendPropertyChanged("IsSerialNumber");
				}
			}
		}

		/// <summary>
		/// This column is VarChar rather than NVarChar, so unlike the other text columns of this
		/// table it is non-Unicode.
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
					this.SendPropertyChanging();
					this._SAPSequence = value;
					this.SendPropertyChanged("SAPSequence");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CustomerName", DbType="NVarChar(50)")]
		public string CustomerName
		{
			get
			{
				return this._CustomerName;
			}
			set
			{
				if ((this._CustomerName != value))
				{
					this.SendPropertyChanging();
					this._CustomerName = value;
					this.SendPropertyChanged("CustomerName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Pagination", DbType="NVarChar(50)")]
		public string Pagination
		{
			get
			{
				return this._Pagination;
			}
			set
			{
				if ((this._Pagination != value))
				{
					this.SendPropertyChanging();
					this._Pagination = value;
					this.SendPropertyChanged("Pagination");
				}
			}
		}

		/// <summary>
		/// LINQ to SQL subscribes to PropertyChanging to snapshot an object on its first change.
		/// PropertyChanged serves bindings and any other listeners.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every setter calls this before it assigns. With no subscribers, for example an object
		/// not yet attached to a DataContext, nothing is raised and no snapshot is taken.
		/// </summary>
		protected virtual void SendPropertyChanging() 
		{
			if ((this.PropertyChanging != null))
			{
				// The shared arguments carry an empty property name, so a PropertyChanging
				// listener learns that the object is about to change but not which property.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Being virtual, this lets a subclass intercept every change notification in one place.
		/// Each call allocates fresh arguments carrying the property name given by the setter.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// One instance is reused for every changing notification of every object, which works
		/// because the empty name never varies. Being static, it is initialized before any setter
		/// can run.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
	}
}
#pragma warning restore 1591
