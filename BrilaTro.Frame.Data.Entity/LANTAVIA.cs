/*
 * Builds the data context and maps the classes for two tables, so that queries and saves through
 * the context reach the database named in the DatabaseAttribute. Each constructor passes a
 * connection and a mapping source to the base DataContext and then calls OnCreated; unless the
 * caller supplies a mapping source, the mapping is read from the Table and Column attributes on
 * the entity classes below. Each entity keeps one private field per column, and each property
 * setter changes that field only when the new value differs, raising PropertyChanging before the
 * write and PropertyChanged after it so the context can record original values and mark the object
 * as changed.
 */
namespace BrilaTro.Frame.Data.Entity
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System;

    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="NORVAREX_NW")]
    public partial class FramDataContext : System.Data.Linq.DataContext
    {
		
		/// <summary>
		/// Static, so one AttributeMappingSource is shared by every context built through the first
		/// three constructors. The model it builds from the entity attributes can then be reused
		/// rather than worked out again for each new context; only the two constructors that take a
		/// MappingSource argument bypass it.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		#region 可扩展性方法定义
		/// <summary>
		/// No body for this partial method appears here. If no other declaration of FramDataContext
		/// implements it, every call to it below does nothing; an implementation would run once at
		/// the end of every constructor, after the base context is set up.
		/// </summary>
		partial void OnCreated();
		#endregion

		/// <summary>
		/// Takes its connection string from the application settings entry
		/// NORVAREX_NWConnectionString, so pointing this constructor at another database means
		/// editing configuration, not code.
		/// </summary>
		public FramDataContext() : 
				base(global::BrilaTro.Frame.Data.Entity.Properties.Settings.Default.NORVAREX_NWConnectionString, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Accepts a connection string or, as the DataContext base allows, a database file path or
		/// server name, and uses the shared attribute mapping.
		/// </summary>
		public FramDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Works over a connection object supplied by the caller, with the shared attribute
		/// mapping, so several contexts or other ADO.NET code can share one connection.
		/// </summary>
		public FramDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Inside this constructor the parameter named mappingSource hides the static field of the
		/// same name. The base therefore receives the caller's mapping source, for example an
		/// XmlMappingSource, and the attributes on the entity classes are not used for this
		/// context.
		/// </summary>
		public FramDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Hides the static field in the same way as the constructor above, here with a
		/// caller-supplied connection; a null mapping source is passed straight to the base, which
		/// rejects it.
		/// </summary>
		public FramDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Query root for the inventory table mapped below. Rows come back as LANTAVIAInventory
		/// objects keyed by ID, and a later query that returns a row this context already loaded
		/// hands back the same object rather than a fresh copy.
		/// </summary>
		public System.Data.Linq.Table<LANTAVIAInventory> LANTAVIAInventory
		{
			get
			{
				return this.GetTable<LANTAVIAInventory>();
			}
		}

        /// <summary>
        /// Query root for the extension table mapped below, built the same way. Rows are matched to
        /// objects by the ID primary key; new objects are added with InsertOnSubmit and written
        /// only when SubmitChanges runs.
        /// </summary>
        public System.Data.Linq.Table<LANTAVIAExtension> LANTAVIAExtension
        {
            get
            {
                return this.GetTable<LANTAVIAExtension>();
            }
        }
    }

    #region 扩展类

    #region 库存表
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAInventory")]
	public partial class LANTAVIAInventory : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument object with an empty property name is raised for every
		/// PropertyChanging event of every instance, so no allocation happens per change. Listeners
		/// learn only that this object is about to change, not which property. That is enough for
		/// the data context, which uses the first such event to copy the object's current values as
		/// its originals.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing field for the primary key; it starts null. The column is NOT NULL and marked
		/// CanBeNull=false, so an object inserted without an ID is rejected when SubmitChanges
		/// sends it.
		/// </summary>
		private string _ID;
		
		private string _InvCode;
		
		private string _InvName;
		
		private string _InvDesc;
		
		private string _InvStd;
		
		private string _InvUnit;
		
		private string _AmountUnit;
		
		private string _ClassCode;
		
		private string _ClassName;
		
		/// <summary>
		/// Value-type fields such as this decimal and the bool flags below start at 0 and false.
		/// Since these columns have no null option, those are the values a new object inserts
		/// unless the caller sets them.
		/// </summary>
		private decimal _InvRate;
		
		private string _InvVersion;
		
		private string _InvBrand;
		
		private bool _InvIQC;
		
		private bool _InvFQC;
		
		private bool _EffectiveEnable;
		
		private decimal _EffectiveDays;
		
		private bool _BatchEnable;
		
		private bool _LotEnable;
		
		private bool _PrintEnable;
		
		private string _WHUser;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		/// <summary>
		/// Starts as default(DateTime), which lies below the lowest value a SQL Server DateTime
		/// column accepts. MTIME must therefore be set before a new object is inserted, or the save
		/// fails.
		/// </summary>
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;
		
		private string _DrawingNo;
		
		private string _Version;

		#region 可扩展性方法定义
		/// <summary>
		/// One hook pair per column. Each Changing hook receives the incoming value before anything
		/// else happens, and each Changed hook runs after the new value is stored and
		/// PropertyChanged has fired. Hooks with no implementation make their calls do nothing, so
		/// the setters behave the same whether or not any hook exists.
		/// </summary>
		partial void OnCreated();
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnInvCodeChanging(string value);
		partial void OnInvCodeChanged();
		partial void OnInvNameChanging(string value);
		partial void OnInvNameChanged();
		partial void OnInvDescChanging(string value);
		partial void OnInvDescChanged();
		partial void OnInvStdChanging(string value);
		partial void OnInvStdChanged();
		partial void OnInvUnitChanging(string value);
		partial void OnInvUnitChanged();
		partial void OnAmountUnitChanging(string value);
		partial void OnAmountUnitChanged();
		partial void OnClassCodeChanging(string value);
		partial void OnClassCodeChanged();
		partial void OnClassNameChanging(string value);
		partial void OnClassNameChanged();
		partial void OnInvRateChanging(decimal value);
		partial void OnInvRateChanged();
		partial void OnInvVersionChanging(string value);
		partial void OnInvVersionChanged();
		partial void OnInvBrandChanging(string value);
		partial void OnInvBrandChanged();
		partial void OnInvIQCChanging(bool value);
		partial void OnInvIQCChanged();
		partial void OnInvFQCChanging(bool value);
		partial void OnInvFQCChanged();
		partial void OnEffectiveEnableChanging(bool value);
		partial void OnEffectiveEnableChanged();
		partial void OnEffectiveDaysChanging(decimal value);
		partial void OnEffectiveDaysChanged();
		partial void OnBatchEnableChanging(bool value);
		partial void OnBatchEnableChanged();
		partial void OnLotEnableChanging(bool value);
		partial void OnLotEnableChanged();
		partial void OnPrintEnableChanging(bool value);
		partial void OnPrintEnableChanged();
		partial void OnWHUserChanging(string value);
		partial void OnWHUserChanged();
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
		partial void OnDrawingNoChanging(string value);
		partial void OnDrawingNoChanged();
		partial void OnVersionChanging(string value);
		partial void OnVersionChanged();
		#endregion
    
    /// <summary>
    /// Only calls OnCreated; no field gets a starting value here, so every property holds its type
    /// default until the caller sets it or a query fills it.
    /// </summary>
    public LANTAVIAInventory()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Storage names the private field, so when the context fills an object from a query it
		/// writes _ID directly, and none of the setter hooks or events run. IsPrimaryKey makes ID
		/// the value the context uses to tell loaded objects apart and to find the row in updates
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
				// For strings, != compares contents, not references. Assigning a different string
				// instance with the same text as the current ID therefore changes nothing and
				// raises no events.
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					// SendPropertyChanging must come before the field is written, because the
					// context copies the original values when it hears this event. If the write
					// came first, the copied original would already hold the new value, and the
					// context would see no change for this column.
					this.SendPropertyChanging();
					this._ID = value;
					// The literal passed here must match the property name exactly, since
					// PropertyChanged listeners such as data bindings look up the property by this
					// string. Renaming the property without changing the string leaves those
					// listeners stale.
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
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
					// OnInvCodeChanging runs before any event, so an implementation that throws
					// stops the change completely: the field keeps its old value and no listener
					// hears of it.
					this.OnInvCodeChanging(value);
					this.SendPropertyChanging();
					this._InvCode = value;
					this.SendPropertyChanged("InvCode");
					// OnInvCodeChanged runs last, after the PropertyChanged listeners, so it sees
					// the stored value. Setting another property from inside it starts that
					// property's own full cycle.
					this.OnInvCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// NVarChar(500) caps the stored text at 500 characters. The setter does not check length,
		/// so a longer name is refused by the server only when SubmitChanges runs, not when it is
		/// assigned.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvName", DbType="NVarChar(500) NOT NULL", CanBeNull=false)]
		public string InvName
		{
			get
			{
				return this._InvName;
			}
			set
			{
				if ((this._InvName != value))
				{
					this.OnInvNameChanging(value);
					this.SendPropertyChanging();
					this._InvName = value;
					this.SendPropertyChanged("InvName");
					this.OnInvNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvDesc", DbType="NVarChar(500)")]
		public string InvDesc
		{
			get
			{
				return this._InvDesc;
			}
			set
			{
				if ((this._InvDesc != value))
				{
					this.OnInvDescChanging(value);
					this.SendPropertyChanging();
					this._InvDesc = value;
					this.SendPropertyChanged("InvDesc");
					this.OnInvDescChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvStd", DbType="NVarChar(500)")]
		public string InvStd
		{
			get
			{
				return this._InvStd;
			}
			set
			{
				if ((this._InvStd != value))
				{
					this.OnInvStdChanging(value);
					this.SendPropertyChanging();
					this._InvStd = value;
					this.SendPropertyChanged("InvStd");
					this.OnInvStdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvUnit", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string InvUnit
		{
			get
			{
				return this._InvUnit;
			}
			set
			{
				if ((this._InvUnit != value))
				{
					this.OnInvUnitChanging(value);
					this.SendPropertyChanging();
					this._InvUnit = value;
					this.SendPropertyChanged("InvUnit");
					this.OnInvUnitChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AmountUnit", DbType="NVarChar(50)")]
		public string AmountUnit
		{
			get
			{
				return this._AmountUnit;
			}
			set
			{
				if ((this._AmountUnit != value))
				{
					this.OnAmountUnitChanging(value);
					this.SendPropertyChanging();
					this._AmountUnit = value;
					this.SendPropertyChanged("AmountUnit");
					this.OnAmountUnitChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ClassCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string ClassCode
		{
			get
			{
				return this._ClassCode;
			}
			set
			{
				if ((this._ClassCode != value))
				{
					this.OnClassCodeChanging(value);
					this.SendPropertyChanging();
					this._ClassCode = value;
					this.SendPropertyChanged("ClassCode");
					this.OnClassCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ClassName", DbType="NVarChar(80) NOT NULL", CanBeNull=false)]
		public string ClassName
		{
			get
			{
				return this._ClassName;
			}
			set
			{
				if ((this._ClassName != value))
				{
					this.OnClassNameChanging(value);
					this.SendPropertyChanging();
					this._ClassName = value;
					this.SendPropertyChanged("ClassName");
					this.OnClassNameChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) holds up to 12 digits before the point and 6 after, for example
		/// 123456789012.123456. A C# decimal can carry more, and the setter does not limit it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvRate", DbType="Decimal(18,6) NOT NULL")]
		public decimal InvRate
		{
			get
			{
				return this._InvRate;
			}
			set
			{
				// Decimal != compares numeric value and ignores trailing zeros, so with InvRate at
				// 1.5, assigning 1.50 counts as no change and raises no events.
				if ((this._InvRate != value))
				{
					this.OnInvRateChanging(value);
					this.SendPropertyChanging();
					this._InvRate = value;
					this.SendPropertyChanged("InvRate");
					this.OnInvRateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvVersion", DbType="NVarChar(50)")]
		public string InvVersion
		{
			get
			{
				return this._InvVersion;
			}
			set
			{
				if ((this._InvVersion != value))
				{
					this.OnInvVersionChanging(value);
					this.SendPropertyChanging();
					this._InvVersion = value;
					this.SendPropertyChanged("InvVersion");
					this.OnInvVersionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvBrand", DbType="NVarChar(50)")]
		public string InvBrand
		{
			get
			{
				return this._InvBrand;
			}
			set
			{
				if ((this._InvBrand != value))
				{
					this.OnInvBrandChanging(value);
					this.SendPropertyChanging();
					this._InvBrand = value;
					this.SendPropertyChanged("InvBrand");
					this.OnInvBrandChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvIQC", DbType="Bit NOT NULL")]
		public bool InvIQC
		{
			get
			{
				return this._InvIQC;
			}
			set
			{
				if ((this._InvIQC != value))
				{
					this.OnInvIQCChanging(value);
					this.SendPropertyChanging();
					this._InvIQC = value;
					this.SendPropertyChanged("InvIQC");
					this.OnInvIQCChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvFQC", DbType="Bit NOT NULL")]
		public bool InvFQC
		{
			get
			{
				return this._InvFQC;
			}
			set
			{
				if ((this._InvFQC != value))
				{
					this.OnInvFQCChanging(value);
					this.SendPropertyChanging();
					this._InvFQC = value;
					this.SendPropertyChanged("InvFQC");
					this.OnInvFQCChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EffectiveEnable", DbType="Bit NOT NULL")]
		public bool EffectiveEnable
		{
			get
			{
				return this._EffectiveEnable;
			}
			set
			{
				if ((this._EffectiveEnable != value))
				{
					this.OnEffectiveEnableChanging(value);
					this.SendPropertyChanging();
					this._EffectiveEnable = value;
					this.SendPropertyChanged("EffectiveEnable");
					this.OnEffectiveEnableChanged();
				}
			}
		}
		
		/// <summary>
		/// Nothing in the class links this value to EffectiveEnable; either can be set on its own,
		/// and neither setter reads the other.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EffectiveDays", DbType="Decimal(18,6) NOT NULL")]
		public decimal EffectiveDays
		{
			get
			{
				return this._EffectiveDays;
			}
			set
			{
				if ((this._EffectiveDays != value))
				{
					this.OnEffectiveDaysChanging(value);
					this.SendPropertyChanging();
					this._EffectiveDays = value;
					this.SendPropertyChanged("EffectiveDays");
					this.OnEffectiveDaysChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BatchEnable", DbType="Bit NOT NULL")]
		public bool BatchEnable
		{
			get
			{
				return this._BatchEnable;
			}
			set
			{
				if ((this._BatchEnable != value))
				{
					this.OnBatchEnableChanging(value);
					this.SendPropertyChanging();
					this._BatchEnable = value;
					this.SendPropertyChanged("BatchEnable");
					this.OnBatchEnableChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LotEnable", DbType="Bit NOT NULL")]
		public bool LotEnable
		{
			get
			{
				return this._LotEnable;
			}
			set
			{
				if ((this._LotEnable != value))
				{
					this.OnLotEnableChanging(value);
					this.SendPropertyChanging();
					this._LotEnable = value;
					this.SendPropertyChanged("LotEnable");
					this.OnLotEnableChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrintEnable", DbType="Bit NOT NULL")]
		public bool PrintEnable
		{
			get
			{
				return this._PrintEnable;
			}
			set
			{
				if ((this._PrintEnable != value))
				{
					this.OnPrintEnableChanging(value);
					this.SendPropertyChanging();
					this._PrintEnable = value;
					this.SendPropertyChanged("PrintEnable");
					this.OnPrintEnableChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHUser", DbType="NVarChar(50)")]
		public string WHUser
		{
			get
			{
				return this._WHUser;
			}
			set
			{
				if ((this._WHUser != value))
				{
					this.OnWHUserChanging(value);
					this.SendPropertyChanging();
					this._WHUser = value;
					this.SendPropertyChanged("WHUser");
					this.OnWHUserChanged();
				}
			}
		}
		
		/// <summary>
		/// MUSER and MUSERName are both NOT NULL with CanBeNull=false, so each insert needs both
		/// set; the class does not fill either one itself.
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
		/// Nothing in the class sets MTIME when other properties change. It holds whatever the
		/// caller last assigned or the row last held.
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
				// DateTime != compares only the tick count and ignores Kind. A local and a UTC
				// value with equal ticks therefore count as equal and raise no events, while two
				// values one tick apart count as a change.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DrawingNo", DbType="NVarChar(50)")]
		public string DrawingNo
		{
			get
			{
				return this._DrawingNo;
			}
			set
			{
				if ((this._DrawingNo != value))
				{
					this.OnDrawingNoChanging(value);
					this.SendPropertyChanging();
					this._DrawingNo = value;
					this.SendPropertyChanged("DrawingNo");
					this.OnDrawingNoChanged();
				}
			}
		}

        /// <summary>
        /// Maps to the column named Version. In code it is unrelated to InvVersion above, which
        /// maps to its own column, and setting one does not touch the other.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Version", DbType = "NVarChar(50)")]
        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                if ((this._Version != value))
                {
                    this.OnVersionChanging(value);
                    this.SendPropertyChanging();
                    this._Version = value;
                    this.SendPropertyChanged("Version");
                    this.OnVersionChanged();
                }
            }
        }

        /// <summary>
        /// The data context subscribes to PropertyChanging on objects it tracks. With no listener
        /// attached, both Send methods below do nothing beyond their null check.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises the shared empty-name argument. It is protected virtual, so a derived class can
		/// override it, and the setters then call the override before the field write.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Creates a new argument object per call carrying the property name, unlike the changing
		/// event, because PropertyChanged listeners use the name to refresh just that property.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
    #endregion

    #region 扩展属性表
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.LANTAVIAExtension")]
    public partial class LANTAVIAExtension : INotifyPropertyChanging, INotifyPropertyChanged
    {

        /// <summary>
        /// Same shared empty-name argument as in LANTAVIAInventory, with the same effect: before
        /// each change the context learns that this object is about to change and copies its
        /// originals.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Primary key backing field, NOT NULL; it starts null, so every new extension row needs an
        /// ID before insert. No association attribute links this class to LANTAVIAInventory, so any
        /// match between the two tables' IDs is up to the callers.
        /// </summary>
        private string _ID;

        private string _Colspan;

        private string _ProjectCode;

        private string _BatchCode;

        private string _Version;

        private string _Brand;

        private string _cFree1;

        private string _cFree2;

        private string _cFree3;

        private string _cFree4;

        private string _cFree5;

        private string _cFree6;

        private string _cFree7;

        private string _cFree8;

        private string _cFree9;

        private string _cFree10;

        private System.DateTime _MTIME;

        private string _MUSER;

        private string _MUSERName;

        private string _WorkPoint;

        private string _EATTRIBUTE1;

        private string _EATTRIBUTE2;

        private string _EATTRIBUTE3;

        private string _EATTRIBUTE4;

        private string _EATTRIBUTE5;

        #region 可扩展性方法定义
        /// <summary>
        /// Same hook pattern as the inventory class. The hooks of each class are separate partial
        /// methods, so an implementation written for one class has no effect on the other.
        /// </summary>
        partial void OnCreated();
        partial void OnIDChanging(string value);
        partial void OnIDChanged();
        partial void OnColspanChanging(string value);
        partial void OnColspanChanged();
        partial void OnProjectCodeChanging(string value);
        partial void OnProjectCodeChanged();
        partial void OnBatchCodeChanging(string value);
        partial void OnBatchCodeChanged();
        partial void OnVersionChanging(string value);
        partial void OnVersionChanged();
        partial void OnBrandChanging(string value);
        partial void OnBrandChanged();
        partial void OncFree1Changing(string value);
        partial void OncFree1Changed();
        partial void OncFree2Changing(string value);
        partial void OncFree2Changed();
        partial void OncFree3Changing(string value);
        partial void OncFree3Changed();
        partial void OncFree4Changing(string value);
        partial void OncFree4Changed();
        partial void OncFree5Changing(string value);
        partial void OncFree5Changed();
        partial void OncFree6Changing(string value);
        partial void OncFree6Changed();
        partial void OncFree7Changing(string value);
        partial void OncFree7Changed();
        partial void OncFree8Changing(string value);
        partial void OncFree8Changed();
        partial void OncFree9Changing(string value);
        partial void OncFree9Changed();
        partial void OncFree10Changing(string value);
        partial void OncFree10Changed();
        partial void OnMTIMEChanging(System.DateTime value);
        partial void OnMTIMEChanged();
        partial void OnMUSERChanging(string value);
        partial void OnMUSERChanged();
        partial void OnMUSERNameChanging(string value);
        partial void OnMUSERNameChanged();
        partial void OnWorkPointChanging(string value);
        partial void OnWorkPointChanged();
        partial void OnEATTRIBUTE1Changing(string value);
        partial void OnEATTRIBUTE1Changed();
        partial void OnEATTRIBUTE2Changing(string value);
        partial void OnEATTRIBUTE2Changed();
        partial void OnEATTRIBUTE3Changing(string value);
        partial void OnEATTRIBUTE3Changed();
        partial void OnEATTRIBUTE4Changing(string value);
        partial void OnEATTRIBUTE4Changed();
        partial void OnEATTRIBUTE5Changing(string value);
        partial void OnEATTRIBUTE5Changed();
        #endregion

        /// <summary>
        /// Only calls OnCreated: every string property starts null and MTIME starts at
        /// default(DateTime) until assigned or loaded.
        /// </summary>
        public LANTAVIAExtension()
        {
            OnCreated();
        }

        /// <summary>
        /// Storage and IsPrimaryKey work as in the inventory class: queries fill _ID directly, and
        /// the context uses ID to tell loaded rows apart.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ID", DbType = "NVarChar(50) NOT NULL", CanBeNull = false, IsPrimaryKey = true)]
        public string ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                if ((this._ID != value))
                {
                    this.OnIDChanging(value);
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                    this.OnIDChanged();
                }
            }
        }

        /// <summary>
        /// Colspan is NOT NULL like ID, MUSER, MUSERName and WorkPoint, and allows up to 500
        /// characters; an object saved without it is refused at SubmitChanges.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Colspan", DbType = "NVarChar(500) NOT NULL", CanBeNull = false)]
        public string Colspan
        {
            get
            {
                return this._Colspan;
            }
            set
            {
                if ((this._Colspan != value))
                {
                    this.OnColspanChanging(value);
                    this.SendPropertyChanging();
                    this._Colspan = value;
                    this.SendPropertyChanged("Colspan");
                    this.OnColspanChanged();
                }
            }
        }

        /// <summary>
        /// ProjectCode, BatchCode, Version, Brand and the ten cFree columns are all nullable
        /// NVarChar(100), so a null here inserts as NULL rather than failing.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ProjectCode", DbType = "NVarChar(100)")]
        public string ProjectCode
        {
            get
            {
                return this._ProjectCode;
            }
            set
            {
                if ((this._ProjectCode != value))
                {
                    this.OnProjectCodeChanging(value);
                    this.SendPropertyChanging();
                    this._ProjectCode = value;
                    this.SendPropertyChanged("ProjectCode");
                    this.OnProjectCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_BatchCode", DbType = "NVarChar(100)")]
        public string BatchCode
        {
            get
            {
                return this._BatchCode;
            }
            set
            {
                if ((this._BatchCode != value))
                {
                    this.OnBatchCodeChanging(value);
                    this.SendPropertyChanging();
                    this._BatchCode = value;
                    this.SendPropertyChanged("BatchCode");
                    this.OnBatchCodeChanged();
                }
            }
        }

        /// <summary>
        /// This Version column allows 100 characters, twice the 50 allowed by
        /// LANTAVIAInventory.Version, so a value copied from here to there can exceed that column's
        /// length.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Version", DbType = "NVarChar(100)")]
        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                if ((this._Version != value))
                {
                    this.OnVersionChanging(value);
                    this.SendPropertyChanging();
                    this._Version = value;
                    this.SendPropertyChanged("Version");
                    this.OnVersionChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Brand", DbType = "NVarChar(100)")]
        public string Brand
        {
            get
            {
                return this._Brand;
            }
            set
            {
                if ((this._Brand != value))
                {
                    this.OnBrandChanging(value);
                    this.SendPropertyChanging();
                    this._Brand = value;
                    this.SendPropertyChanged("Brand");
                    this.OnBrandChanged();
                }
            }
        }

        /// <summary>
        /// The ten cFree properties repeat one pattern with numbered names. Each maps to its own
        /// column and raises its own name, so setting cFree3 reports cFree3 to PropertyChanged
        /// listeners.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree1", DbType = "NVarChar(100)")]
        public string cFree1
        {
            get
            {
                return this._cFree1;
            }
            set
            {
                if ((this._cFree1 != value))
                {
                    this.OncFree1Changing(value);
                    this.SendPropertyChanging();
                    this._cFree1 = value;
                    this.SendPropertyChanged("cFree1");
                    this.OncFree1Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree2", DbType = "NVarChar(100)")]
        public string cFree2
        {
            get
            {
                return this._cFree2;
            }
            set
            {
                if ((this._cFree2 != value))
                {
                    this.OncFree2Changing(value);
                    this.SendPropertyChanging();
                    this._cFree2 = value;
                    this.SendPropertyChanged("cFree2");
                    this.OncFree2Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree3", DbType = "NVarChar(100)")]
        public string cFree3
        {
            get
            {
                return this._cFree3;
            }
            set
            {
                if ((this._cFree3 != value))
                {
                    this.OncFree3Changing(value);
                    this.SendPropertyChanging();
                    this._cFree3 = value;
                    this.SendPropertyChanged("cFree3");
                    this.OncFree3Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree4", DbType = "NVarChar(100)")]
        public string cFree4
        {
            get
            {
                return this._cFree4;
            }
            set
            {
                if ((this._cFree4 != value))
                {
                    this.OncFree4Changing(value);
                    this.SendPropertyChanging();
                    this._cFree4 = value;
                    this.SendPropertyChanged("cFree4");
                    this.OncFree4Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree5", DbType = "NVarChar(100)")]
        public string cFree5
        {
            get
            {
                return this._cFree5;
            }
            set
            {
                if ((this._cFree5 != value))
                {
                    this.OncFree5Changing(value);
                    this.SendPropertyChanging();
                    this._cFree5 = value;
                    this.SendPropertyChanged("cFree5");
                    this.OncFree5Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree6", DbType = "NVarChar(100)")]
        public string cFree6
        {
            get
            {
                return this._cFree6;
            }
            set
            {
                if ((this._cFree6 != value))
                {
                    this.OncFree6Changing(value);
                    this.SendPropertyChanging();
                    this._cFree6 = value;
                    this.SendPropertyChanged("cFree6");
                    this.OncFree6Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree7", DbType = "NVarChar(100)")]
        public string cFree7
        {
            get
            {
                return this._cFree7;
            }
            set
            {
                if ((this._cFree7 != value))
                {
                    this.OncFree7Changing(value);
                    this.SendPropertyChanging();
                    this._cFree7 = value;
                    this.SendPropertyChanged("cFree7");
                    this.OncFree7Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree8", DbType = "NVarChar(100)")]
        public string cFree8
        {
            get
            {
                return this._cFree8;
            }
            set
            {
                if ((this._cFree8 != value))
                {
                    this.OncFree8Changing(value);
                    this.SendPropertyChanging();
                    this._cFree8 = value;
                    this.SendPropertyChanged("cFree8");
                    this.OncFree8Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree9", DbType = "NVarChar(100)")]
        public string cFree9
        {
            get
            {
                return this._cFree9;
            }
            set
            {
                if ((this._cFree9 != value))
                {
                    this.OncFree9Changing(value);
                    this.SendPropertyChanging();
                    this._cFree9 = value;
                    this.SendPropertyChanged("cFree9");
                    this.OncFree9Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_cFree10", DbType = "NVarChar(100)")]
        public string cFree10
        {
            get
            {
                return this._cFree10;
            }
            set
            {
                if ((this._cFree10 != value))
                {
                    this.OncFree10Changing(value);
                    this.SendPropertyChanging();
                    this._cFree10 = value;
                    this.SendPropertyChanged("cFree10");
                    this.OncFree10Changed();
                }
            }
        }

        /// <summary>
        /// As in the inventory class, MTIME is NOT NULL and starts at default(DateTime), below the
        /// SQL Server DateTime range, so it must be assigned before an insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_MTIME", DbType = "DateTime NOT NULL")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_MUSER", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_MUSERName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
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
        /// Unlike every other text column in these two classes, WorkPoint here is VarChar rather
        /// than NVarChar, so it is stored without Unicode. Characters missing from the column's
        /// code page do not survive the round trip, whereas LANTAVIAInventory.WorkPoint is
        /// NVarChar(50).
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_WorkPoint", DbType = "VarChar(50) NOT NULL", CanBeNull = false)]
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

        /// <summary>
        /// The five EATTRIBUTE columns are nullable NVarChar(50), half the length allowed for the
        /// cFree columns above.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EATTRIBUTE1", DbType = "NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EATTRIBUTE2", DbType = "NVarChar(50)")]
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
                    this.OnEATTRIBUTE2Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE2 = value;
                    this.SendPropertyChanged("EATTRIBUTE2");
                    this.OnEATTRIBUTE2Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EATTRIBUTE3", DbType = "NVarChar(50)")]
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
                    this.OnEATTRIBUTE3Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE3 = value;
                    this.SendPropertyChanged("EATTRIBUTE3");
                    this.OnEATTRIBUTE3Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EATTRIBUTE4", DbType = "NVarChar(50)")]
        public string EATTRIBUTE4
        {
            get
            {
                return this._EATTRIBUTE4;
            }
            set
            {
                if ((this._EATTRIBUTE4 != value))
                {
                    this.OnEATTRIBUTE4Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE4 = value;
                    this.SendPropertyChanged("EATTRIBUTE4");
                    this.OnEATTRIBUTE4Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EATTRIBUTE5", DbType = "NVarChar(50)")]
        public string EATTRIBUTE5
        {
            get
            {
                return this._EATTRIBUTE5;
            }
            set
            {
                if ((this._EATTRIBUTE5 != value))
                {
                    this.OnEATTRIBUTE5Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE5 = value;
                    this.SendPropertyChanged("EATTRIBUTE5");
                    this.OnEATTRIBUTE5Changed();
                }
            }
        }


        /// <summary>
        /// The data context listens to PropertyChanging for change tracking. PropertyChanged is
        /// raised for other listeners and is not what the context relies on to save.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for listeners before raising. With none attached, as on an object not yet added
        /// to a context, setters still store the value and run their hooks.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Allocates one event argument per actual change. Setters skip this call when the value is
        /// equal, so repeated equal assignments cost only the comparison.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #endregion

    #endregion
}
#pragma warning restore 1591
