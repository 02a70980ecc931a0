/*
 * Maps each row of the dbo.ICSMTDOC table to an ICSMTDOC object for LINQ to SQL. Every column has
 * a private backing field and a public property whose ColumnAttribute gives the SQL type and
 * nullability, and for ID it also marks the primary key. Each setter ignores a value equal to the
 * current one. Otherwise it calls its OnXChanging hook, raises PropertyChanging, stores the value,
 * raises PropertyChanged with the property name and calls OnXChanged. A DataContext tracking the
 * object learns from that PropertyChanging call that the row has been edited and needs an update
 * on SubmitChanges.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSMTDOC")]
	public partial class ICSMTDOC : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance is shared by every object and every property. The changing event always
		/// carries an empty property name, so a listener learns only that this object is about to
		/// change, not which column; one static instance also avoids an allocation per setter call.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing field of the primary key. It is null until assigned, and the key column is NOT
		/// NULL, so a row cannot be inserted while it stays null.
		/// </summary>
		private string _ID;
		
		private string _MTDOCCode;
		
		private string _DepCode;
		
		private string _WHCode;
		
		private string _Sequence;
		
		private string _INVCode;
		
		private string _SOCode;
		
		private string _SOSequence;
		
		/// <summary>
		/// A value type, so a new object starts at 0 rather than null. That 0 is what gets written
		/// if Quantity is never assigned.
		/// </summary>
		private decimal _Quantity;
		
		/// <summary>
		/// Nullable, so null stands for SQL NULL in the column, which is distinct from 0; the same
		/// holds for MTDOCQuantity.
		/// </summary>
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _MTDOCQuantity;
		
		private string _MTDOCType;
		
		private string _Memo;
		
		private string _Status;
		
		private string _CreatePerson;
		
		/// <summary>
		/// Starts at DateTime.MinValue, which lies below the earliest value a SQL Server datetime
		/// column accepts, so it must be assigned before the object is inserted.
		/// </summary>
		private System.DateTime _CreateDateTime;
		
		private string _MTDOCID;
		
		private string _MTDOCDetailID;
		
		private string _ExtensionID;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		/// <summary>
		/// Same constraint as CreateDateTime: neither the field nor the column allows null, so a
		/// real time must be set before insert.
		/// </summary>
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _SAPSequence;
		
    #region Extensibility Method Definitions
    /// <summary>
    /// A partial method with no implementation compiles away along with every call to it, so these
    /// hooks cost nothing unless a body is supplied. LINQ to SQL calls OnLoaded after materializing
    /// a row and OnValidate before submitting one.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    /// <summary>
    /// Each Changing/Changed pair wraps one setter. OnXChanging sees the old field and the incoming
    /// value before any event is raised, and OnXChanged runs after the store and after
    /// PropertyChanged.
    /// </summary>
    partial void OnIDChanging(string value);
    partial void OnIDChanged();
    partial void OnMTDOCCodeChanging(string value);
    partial void OnMTDOCCodeChanged();
    partial void OnDepCodeChanging(string value);
    partial void OnDepCodeChanged();
    partial void OnWHCodeChanging(string value);
    partial void OnWHCodeChanged();
    partial void OnSequenceChanging(string value);
    partial void OnSequenceChanged();
    partial void OnINVCodeChanging(string value);
    partial void OnINVCodeChanged();
    partial void OnSOCodeChanging(string value);
    partial void OnSOCodeChanged();
    partial void OnSOSequenceChanging(string value);
    partial void OnSOSequenceChanged();
    partial void OnQuantityChanging(decimal value);
    partial void OnQuantityChanged();
    partial void OnAmountChanging(System.Nullable<decimal> value);
    partial void OnAmountChanged();
    partial void OnMTDOCQuantityChanging(System.Nullable<decimal> value);
    partial void OnMTDOCQuantityChanged();
    partial void OnMTDOCTypeChanging(string value);
    partial void OnMTDOCTypeChanged();
    partial void OnMemoChanging(string value);
    partial void OnMemoChanged();
    partial void OnStatusChanging(string value);
    partial void OnStatusChanged();
    partial void OnCreatePersonChanging(string value);
    partial void OnCreatePersonChanged();
    partial void OnCreateDateTimeChanging(System.DateTime value);
    partial void OnCreateDateTimeChanged();
    partial void OnMTDOCIDChanging(string value);
    partial void OnMTDOCIDChanged();
    partial void OnMTDOCDetailIDChanging(string value);
    partial void OnMTDOCDetailIDChanged();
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
    partial void OnSAPSequenceChanging(string value);
    partial void OnSAPSequenceChanged();
    #endregion
		
		public ICSMTDOC()
		{
			// This is the only work done at construction. Every field keeps its default (null
			// strings, zero decimal, DateTime.MinValue, null nullables) until it is assigned or
			// loaded.
			OnCreated();
		}
		
		/// <summary>
		/// IsPrimaryKey makes ID the value LINQ to SQL uses to address this object's row in updates
		/// and deletes.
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
				// String != compares content, so assigning an equal string, or null over null,
				// raises no events and leaves the object looking unchanged to a tracker.
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					// Raised before the store so a listener such as a change tracker still sees
					// the old value. If it were moved after the assignment, the original would be
					// lost to that listener.
					this.SendPropertyChanging();
					this._ID = value;
					// The literal must match the property name exactly, or bound listeners refresh
					// the wrong member or none.
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		/// <summary>
		/// With CanBeNull=false and a NOT NULL column, leaving this null makes the insert or update
		/// fail at the database.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTDOCCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MTDOCCode
		{
			get
			{
				return this._MTDOCCode;
			}
			set
			{
				if ((this._MTDOCCode != value))
				{
					this.OnMTDOCCodeChanging(value);
					this.SendPropertyChanging();
					this._MTDOCCode = value;
					this.SendPropertyChanged("MTDOCCode");
					this.OnMTDOCCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// This column has no NOT NULL, so null is a valid stored value here, unlike WHCode.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DepCode", DbType="NVarChar(50)")]
		public string DepCode
		{
			get
			{
				return this._DepCode;
			}
			set
			{
				if ((this._DepCode != value))
				{
					this.OnDepCodeChanging(value);
					this.SendPropertyChanging();
					this._DepCode = value;
					this.SendPropertyChanged("DepCode");
					this.OnDepCodeChanged();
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string INVCode
		{
			get
			{
				return this._INVCode;
			}
			set
			{
				if ((this._INVCode != value))
				{
					this.OnINVCodeChanging(value);
					this.SendPropertyChanging();
					this._INVCode = value;
					this.SendPropertyChanged("INVCode");
					this.OnINVCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SOCode", DbType="NVarChar(50)")]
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
					this.OnSOCodeChanging(value);
					this.SendPropertyChanging();
					this._SOCode = value;
					this.SendPropertyChanged("SOCode");
					this.OnSOCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SOSequence", DbType="NVarChar(50)")]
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
					this.OnSOSequenceChanging(value);
					this.SendPropertyChanging();
					this._SOSequence = value;
					this.SendPropertyChanged("SOSequence");
					this.OnSOSequenceChanged();
				}
			}
		}
		
		/// <summary>
		/// The column keeps three decimal places, so a value with more, such as 1.2345, does not
		/// come back from the database unchanged.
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
				// Decimal equality ignores trailing zeros. Setting 5.0 over 5.00 counts as equal
				// and raises nothing, even though the stored scale differs.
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
		/// Amount keeps six decimal places and MTDOCQuantity two. For example, 2.125 fits Quantity
		/// and Amount exactly but not MTDOCQuantity.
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
				// This is a lifted comparison on Nullable<decimal>: null over null counts as equal
				// and is skipped, while 0 over null counts as a change.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTDOCQuantity", DbType="Decimal(18,2)")]
		public System.Nullable<decimal> MTDOCQuantity
		{
			get
			{
				return this._MTDOCQuantity;
			}
			set
			{
				if ((this._MTDOCQuantity != value))
				{
					this.OnMTDOCQuantityChanging(value);
					this.SendPropertyChanging();
					this._MTDOCQuantity = value;
					this.SendPropertyChanged("MTDOCQuantity");
					this.OnMTDOCQuantityChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTDOCType", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string MTDOCType
		{
			get
			{
				return this._MTDOCType;
			}
			set
			{
				if ((this._MTDOCType != value))
				{
					this.OnMTDOCTypeChanging(value);
					this.SendPropertyChanging();
					this._MTDOCType = value;
					this.SendPropertyChanged("MTDOCType");
					this.OnMTDOCTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Memo", DbType="NVarChar(500)")]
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
		
		/// <summary>
		/// Status allows only 10 characters, against 50 for the other code columns, so a longer
		/// string does not fit when submitted.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTDOCID", DbType="NVarChar(50)")]
		public string MTDOCID
		{
			get
			{
				return this._MTDOCID;
			}
			set
			{
				if ((this._MTDOCID != value))
				{
					this.OnMTDOCIDChanging(value);
					this.SendPropertyChanging();
					this._MTDOCID = value;
					this.SendPropertyChanged("MTDOCID");
					this.OnMTDOCIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTDOCDetailID", DbType="NVarChar(50)")]
		public string MTDOCDetailID
		{
			get
			{
				return this._MTDOCDetailID;
			}
			set
			{
				if ((this._MTDOCDetailID != value))
				{
					this.OnMTDOCDetailIDChanging(value);
					this.SendPropertyChanging();
					this._MTDOCDetailID = value;
					this.SendPropertyChanged("MTDOCDetailID");
					this.OnMTDOCDetailIDChanged();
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
		/// SAPSequence is the only VarChar (non-Unicode) column in this entity; every other text
		/// column is NVarChar, so characters outside the database code page may not survive storage
		/// here.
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
		
		/// <summary>
		/// Raised by every property setter. Both events stay null while nobody subscribes.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a derived class can intercept notifications. With no subscribers it does
		/// nothing, and it always passes the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, this one names the changed property, so it allocates fresh
		/// arguments on each call.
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
#pragma warning restore 1591
