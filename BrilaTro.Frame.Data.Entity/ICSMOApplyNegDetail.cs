/*
 * Maps one row of dbo.ICSMOApplyNegDetail to an object that LINQ to SQL can load, track and save.
 * When rows are loaded, LINQ to SQL writes each column straight into the private field named by
 * Storage, so the setters, hooks and events do not run then. When a caller sets a property, the
 * setter skips equal values and then runs a fixed sequence: Changing hook, PropertyChanging,
 * store, PropertyChanged, Changed hook. Raising PropertyChanging before the store lets the data
 * context copy the old values the first time an entity is edited, so it does not need a copy of
 * every row it loads. All instances share one static event-args object for PropertyChanging.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSMOApplyNegDetail")]
	public partial class ICSMOApplyNegDetail : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Backs the primary key. The column has no database-generated setting, so the caller must
		/// supply this value before the row is inserted.
		/// </summary>
		private string _ID;

		private string _ApplyNegCode;

		private string _Sequence;

		private string _SourceDetailID;

		private string _InvCode;

		private string _WHCode;

		/// <summary>
		/// A non-nullable decimal starts at zero, so a detail whose quantity is never set is saved
		/// as 0 instead of being refused by the NOT NULL column.
		/// </summary>
		private decimal _Quantity;

		private decimal? _Amount;

		private decimal? _IssueNegQuantity;

		private string _ExtensionID;

		private string _MUSER;

		private string _MUSERName;

		/// <summary>
		/// Starts at DateTime.MinValue, which is earlier than the SQL DateTime type can hold, so
		/// MTIME must be assigned before the row is inserted.
		/// </summary>
		private System.DateTime _MTIME;

		private string _WorkPoint;

		private string _EATTRIBUTE;

		private string _SAPSequence;

		/// <summary>
		/// One instance serves every PropertyChanging event on every entity of this type. This
		/// works because the event carries an empty property name and no per-call data.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		#region Extensibility Method Definitions
		/// <summary>
		/// These are hooks for another part of the partial class. A hook with no body there removes
		/// its calls, so it costs nothing. Each Changing hook receives the proposed value while the
		/// field still holds the old one, so throwing from it cancels the assignment before any
		/// event fires.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnApplyNegCodeChanging(string value);
		partial void OnApplyNegCodeChanged();
		partial void OnSequenceChanging(string value);
		partial void OnSequenceChanged();
		partial void OnSourceDetailIDChanging(string value);
		partial void OnSourceDetailIDChanged();
		partial void OnInvCodeChanging(string value);
		partial void OnInvCodeChanged();
		partial void OnWHCodeChanging(string value);
		partial void OnWHCodeChanged();
		partial void OnQuantityChanging(decimal value);
		partial void OnQuantityChanged();
		partial void OnAmountChanging(decimal? value);
		partial void OnAmountChanged();
		partial void OnIssueNegQuantityChanging(decimal? value);
		partial void OnIssueNegQuantityChanged();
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
		partial void OnEATTRIBUTEChanging(string value);
		partial void OnEATTRIBUTEChanged();
		partial void OnSAPSequenceChanging(string value);
		partial void OnSAPSequenceChanged();
		#endregion

		/// <summary>
		/// LINQ to SQL also calls this parameterless constructor when it materializes a row, so
		/// OnCreated runs for loaded entities as well as new ones, before their fields are filled.
		/// </summary>
		public ICSMOApplyNegDetail()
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
			// LINQ to SQL does not allow the identity member of a tracked entity to change, so ID
			// must be set before the entity is attached or inserted.
			set
			{
				// Strings compare by value and ordinally. Assigning the same text, or null over
				// null, raises no events and marks nothing as changed.
				if ((this._ID != value))
				{
					// The Changing hook runs first so it can reject the value while nothing has
					// happened yet. PropertyChanging must come before the store so the tracker
					// still sees the old value.
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyNegCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ApplyNegCode
		{
			get
			{
				return this._ApplyNegCode;
			}
			set
			{
				if ((this._ApplyNegCode != value))
				{
					this.OnApplyNegCodeChanging(value);
					this.SendPropertyChanging();
					this._ApplyNegCode = value;
					this.SendPropertyChanged("ApplyNegCode");
					this.OnApplyNegCodeChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceDetailID", DbType="NVarChar(50)")]
		public string SourceDetailID
		{
			get
			{
				return this._SourceDetailID;
			}
			set
			{
				if ((this._SourceDetailID != value))
				{
					this.OnSourceDetailIDChanging(value);
					this.SendPropertyChanging();
					this._SourceDetailID = value;
					this.SendPropertyChanged("SourceDetailID");
					this.OnSourceDetailIDChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHCode", DbType="NVarChar(50)")]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal Quantity
		{
			get
			{
				return this._Quantity;
			}
			set
			{
				// Decimal equality ignores trailing zeros. For example, setting Quantity from 5.0
				// to 5.00 is skipped, so a change of scale alone is never tracked.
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
				// For nullable decimals, null and 0 are different values. Going from null to 0
				// raises both events, while going from null to null raises none.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IssueNegQuantity", DbType="Decimal(18,6)")]
		public decimal? IssueNegQuantity
		{
			get
			{
				return this._IssueNegQuantity;
			}
			set
			{
				if ((this._IssueNegQuantity != value))
				{
					this.OnIssueNegQuantityChanging(value);
					this.SendPropertyChanging();
					this._IssueNegQuantity = value;
					this.SendPropertyChanged("IssueNegQuantity");
					this.OnIssueNegQuantityChanged();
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
					this.OnEATTRIBUTEChanging(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE = value;
					this.SendPropertyChanged("EATTRIBUTE");
					this.OnEATTRIBUTEChanged();
				}
			}
		}

		/// <summary>
		/// This is a non-Unicode VarChar column, unlike the NVarChar columns around it. Characters
		/// outside the database code page cannot be stored as given.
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
		/// The empty name means a listener cannot tell which property is about to change. It only
		/// learns that the entity is about to be edited.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Unlike PropertyChanging, a new args object is created on each call so that it carries
		/// the property name.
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
