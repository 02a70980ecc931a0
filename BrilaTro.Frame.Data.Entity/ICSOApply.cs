/*
 * Maps each row of the dbo.ICSOApply table to an ICSOApply object for LINQ to SQL, holding one
 * private field per column and exposing it through a property whose ColumnAttribute gives the
 * column's database type and nullability. Every property setter follows the same guarded sequence:
 * return if the value is equal, call the per-property Changing hook, raise PropertyChanging, store
 * the field, raise PropertyChanged with the property name, then call the Changed hook. A
 * DataContext that listens to PropertyChanging learns of an edit before the field moves, which
 * lets it keep the original row for the later update. The two Send methods are the only places the
 * events are raised.
 */
namespace BrilaTro.Frame.Data.Entity {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;






	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ICSOApply")]
	public partial class ICSOApply : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// raise, so listeners learn that some property is about to change but not which one, and
		/// no new args object is allocated per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Each backing field is named as the Storage of its ColumnAttribute, so LINQ to SQL writes
		/// it directly when loading a row; materialization therefore neither runs the setters nor
		/// raises events or hooks.
		/// </summary>
		private string _ID;
		
		private string _ApplyCode;
		
		private string _Sequence;
		
		private string _SourceCode;
		
		private string _SourceSequence;
		
		private string _InvCode;
		
		/// <summary>
		/// A plain decimal starts at 0, so a new row inserted without setting Quantity stores 0
		/// instead of being rejected by the NOT NULL column.
		/// </summary>
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private System.Nullable<decimal> _IssueQuantity;
		
		private string _WHCode;
		
		private string _Type;
		
		private string _Status;
		
		private string _CreatePerson;
		
		/// <summary>
		/// Starts at DateTime.MinValue, which is earlier than the SQL Server DateTime type can
		/// hold, so CreateDateTime must be assigned before a new row is submitted.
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

		private string _SAPSequence;
		
		private string _VenCode;

		private string _VenName;
		
		#region 可扩展性方法定义
		/// <summary>
		/// Hooks that another part of this partial class may implement; calls to a hook with no
		/// body do nothing. Each Changing hook receives the incoming value while the field still
		/// holds the old one, and each Changed hook runs after the events.
		/// </summary>
		partial void OnCreated();
		partial void IDChanging(string value);
		partial void IDChanged();
		partial void ApplyCodeChanging(string value);
		partial void ApplyCodeChanged();
		partial void SequenceChanging(string value);
		partial void SequenceChanged();
		partial void SourceCodeChanging(string value);
		partial void SourceCodeChanged();
		partial void SourceSequenceChanging(string value);
		partial void SourceSequenceChanged();
		partial void InvCodeChanging(string value);
		partial void InvCodeChanged();
		partial void QuantityChanging(decimal value);
		partial void QuantityChanged();
		partial void AmountChanging(System.Nullable<decimal> value);
		partial void AmountChanged();
		partial void IssueQuantityChanging(System.Nullable<decimal> value);
		partial void IssueQuantityChanged();
		partial void WHCodeChanging(string value);
		partial void WHCodeChanged();
		partial void TypeChanging(string value);
		partial void TypeChanged();
		partial void StatusChanging(string value);
		partial void StatusChanged();
		partial void CreatePersonChanging(string value);
		partial void CreatePersonChanged();
		partial void CreateDateTimeChanging(System.DateTime value);
		partial void CreateDateTimeChanged();
		partial void ApplyIDChanging(string value);
		partial void ApplyIDChanged();
		partial void ApplyDetailIDChanging(string value);
		partial void ApplyDetailIDChanged();
		partial void ExtensionIDChanging(string value);
		partial void ExtensionIDChanged();
		partial void MUSERChanging(string value);
		partial void MUSERChanged();
		partial void MUSERNameChanging(string value);
		partial void MUSERNameChanged();
		partial void MTIMEChanging(System.DateTime value);
		partial void MTIMEChanged();
		partial void WorkPointChanging(string value);
		partial void WorkPointChanged();
		partial void EATTRIBUTEChanging(string value);
		partial void EATTRIBUTEChanged();
		partial void SAPSequenceChanging(string value);
		partial void SAPSequenceChanged();
		partial void VenCodeChanging(string value);
		partial void VenCodeChanged();
		partial void VenNameChanging(string value);
		partial void VenNameChanged();
		#endregion
		
		/// <summary>
		/// OnCreated runs for every object built through this constructor, including those LINQ to
		/// SQL creates before filling their fields from a row, so code placed there sees empty
		/// fields.
		/// </summary>
		public ICSOApply()
		{
			OnCreated();
		}
		
		/// <summary>
		/// ID is the primary key that LINQ to SQL uses to identify the object; because no column
		/// sets UpdateCheck, every mapped column defaults to taking part in the
		/// optimistic-concurrency check on update.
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
				// String != compares ordinally and treats null and the empty string as different,
				// so assigning the same text raises nothing, while changing null to an empty
				// string raises both events and both hooks.
				if ((this._ID != value))
				{
					// The Changing hook and PropertyChanging must run while the field still holds
					// the old value so a change tracker can record it; moving the assignment
					// earlier would let the tracker see only the new value.
					this.IDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.IDChanged();
				}
			}
		}
		
		/// <summary>
		/// Like every string property in this class, the setter checks neither null nor length; the
		/// NOT NULL and 50-character limits are applied only by the database when the row is
		/// submitted.
		/// </summary>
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
					this.ApplyCodeChanging(value);
					this.SendPropertyChanging();
					this._ApplyCode = value;
					this.SendPropertyChanged("ApplyCode");
					this.ApplyCodeChanged();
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
					this.SequenceChanging(value);
					this.SendPropertyChanging();
					this._Sequence = value;
					this.SendPropertyChanged("Sequence");
					this.SequenceChanged();
				}
			}
		}
		
		/// <summary>
		/// SourceCode's DbType has no NOT NULL, so null is a valid stored value here, unlike
		/// ApplyCode or InvCode.
		/// </summary>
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
					this.SourceCodeChanging(value);
					this.SendPropertyChanging();
					this._SourceCode = value;
					this.SendPropertyChanged("SourceCode");
					this.SourceCodeChanged();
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
					this.SourceSequenceChanging(value);
					this.SendPropertyChanging();
					this._SourceSequence = value;
					this.SendPropertyChanged("SourceSequence");
					this.SourceSequenceChanged();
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
					this.InvCodeChanging(value);
					this.SendPropertyChanging();
					this._InvCode = value;
					this.SendPropertyChanged("InvCode");
					this.InvCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) holds at most 12 digits before the point and 6 after. The != test compares
		/// numeric value, not scale: with 5.0m held, assigning 5.00m finds them equal, raises
		/// nothing and keeps 5.0m.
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
					this.QuantityChanging(value);
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
					this.QuantityChanged();
				}
			}
		}
		
		/// <summary>
		/// On Nullable&lt;decimal&gt;, != treats null and 0 as different but two nulls as equal, so
		/// clearing an Amount that is already null raises no events, while setting 0 on a null
		/// Amount raises both.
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
					this.AmountChanging(value);
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
					this.AmountChanged();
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
					this.IssueQuantityChanging(value);
					this.SendPropertyChanging();
					this._IssueQuantity = value;
					this.SendPropertyChanged("IssueQuantity");
					this.IssueQuantityChanged();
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
					this.WHCodeChanging(value);
					this.SendPropertyChanging();
					this._WHCode = value;
					this.SendPropertyChanged("WHCode");
					this.WHCodeChanged();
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
					this.TypeChanging(value);
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
					this.TypeChanged();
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
					this.StatusChanging(value);
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
					this.StatusChanged();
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
					this.CreatePersonChanging(value);
					this.SendPropertyChanging();
					this._CreatePerson = value;
					this.SendPropertyChanged("CreatePerson");
					this.CreatePersonChanged();
				}
			}
		}
		
		/// <summary>
		/// DateTime != compares ticks only, so a value with the same ticks but a different Kind is
		/// treated as unchanged and is not stored.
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
					this.CreateDateTimeChanging(value);
					this.SendPropertyChanging();
					this._CreateDateTime = value;
					this.SendPropertyChanged("CreateDateTime");
					this.CreateDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyID", DbType="NVarChar(50)")]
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
					this.ApplyIDChanging(value);
					this.SendPropertyChanging();
					this._ApplyID = value;
					this.SendPropertyChanged("ApplyID");
					this.ApplyIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ApplyDetailID", DbType="NVarChar(50)")]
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
					this.ApplyDetailIDChanging(value);
					this.SendPropertyChanging();
					this._ApplyDetailID = value;
					this.SendPropertyChanged("ApplyDetailID");
					this.ApplyDetailIDChanged();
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
					this.ExtensionIDChanging(value);
					this.SendPropertyChanging();
					this._ExtensionID = value;
					this.SendPropertyChanged("ExtensionID");
					this.ExtensionIDChanged();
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
					this.MUSERChanging(value);
					this.SendPropertyChanging();
					this._MUSER = value;
					this.SendPropertyChanged("MUSER");
					this.MUSERChanged();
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
					this.MUSERNameChanging(value);
					this.SendPropertyChanging();
					this._MUSERName = value;
					this.SendPropertyChanged("MUSERName");
					this.MUSERNameChanged();
				}
			}
		}
		
		/// <summary>
		/// MTIME has the same DateTime.MinValue default as CreateDateTime, and nothing in this
		/// class updates it on edit, so callers assign it before inserting or updating.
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
					this.MTIMEChanging(value);
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
					this.MTIMEChanged();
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
					this.WorkPointChanging(value);
					this.SendPropertyChanging();
					this._WorkPoint = value;
					this.SendPropertyChanged("WorkPoint");
					this.WorkPointChanged();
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
					this.EATTRIBUTEChanging(value);
					this.SendPropertyChanging();
					this._EATTRIBUTE = value;
					this.SendPropertyChanged("EATTRIBUTE");
					this.EATTRIBUTEChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SAPSequence", DbType="NVarChar(50)")]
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
					this.SAPSequenceChanging(value);
					this.SendPropertyChanging();
					this._SAPSequence = value;
					this.SendPropertyChanged("SAPSequence");
					this.SAPSequenceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VenCode", DbType="NVarChar(50)")]public string VenCode
		{
			get
			{
				return this._VenCode;
			}
			set
			{
				if ((this._VenCode != value))
				{
					this.VenCodeChanging(value);
					this.SendPropertyChanging();
					this._VenCode = value;
					this.SendPropertyChanged("VenCode");
					this.VenCodeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VenName", DbType="NVarChar(50)")]public string VenName
		{
			get
			{
				return this._VenName;
			}
			set
			{
				if ((this._VenName != value))
				{
					this.VenNameChanging(value);
					this.SendPropertyChanging();
					this._VenName = value;
					this.SendPropertyChanged("VenName");
					this.VenNameChanged();
				}
			}
		}

		/// <summary>
		/// Declared by INotifyPropertyChanging; a DataContext tracking this entity subscribes here
		/// to be told before each field changes.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a subclass can alter how the notification is raised; the null check skips the
		/// raise when no handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
            if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, each raise allocates fresh args carrying the property name,
		/// so listeners such as data bindings can react to the one property that changed.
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
