/*
 * Maps each row of dbo.LANTAVIAWarehouse to an object for LINQ to SQL. Each object holds a
 * warehouse's code and name, five Bit flags (Enable, BatchEnable, Asset, Proxy, InCost) and the
 * MUSER/MTIME audit columns. Every setter follows one pattern: no events when the value is
 * unchanged, otherwise PropertyChanging, then the store, then PropertyChanged with the property
 * name. Change tracking and bindings thus see each real change once, with the old value still
 * readable during the first event.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using System.ComponentModel;
namespace BrilaTro.Frame.Data.Entity
{
	/// <summary>
	/// The table name fixes where queries and inserts go; only the Column-attributed properties
	/// below are mapped.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAWarehouse")]
	public class LANTAVIAWarehouse : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args object with an empty property name is used for every PropertyChanging
		/// event of every instance, so that event does not identify the property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private string _ID;

		private string _WarehouseCode;

		private string _WarehouseName;

		private bool _Enable;

		private bool _BatchEnable;

		private bool _Asset;

		private bool _Proxy;

		private bool _InCost;

		private string _MUSER;

		private string _MUSERName;

		private System.DateTime _MTIME;

		private string _WorkPoint;

		private string _EATTRIBUTE1;
		
		public LANTAVIAWarehouse()
		{
		}
		
		/// <summary>
		/// ID is the sole primary key here, and LINQ to SQL does not allow it to change on a
		/// tracked object.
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
				if ((this._ID != value))
				{
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		/// <summary>
		/// WarehouseCode is required but is not a key, and the mapping declares no uniqueness for
		/// it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WarehouseCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string WarehouseCode
		{
			get
			{
				return this._WarehouseCode;
			}
			set
			{
				if ((this._WarehouseCode != value))
				{
					this.SendPropertyChanging();
					this._WarehouseCode = value;
					this.SendPropertyChanged("WarehouseCode");
				}
			}
		}
		
		/// <summary>
		/// WarehouseName allows 100 characters, twice the NVarChar(50) width of every other text
		/// column in this entity.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WarehouseName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string WarehouseName
		{
			get
			{
				return this._WarehouseName;
			}
			set
			{
				if ((this._WarehouseName != value))
				{
					this.SendPropertyChanging();
					this._WarehouseName = value;
					this.SendPropertyChanged("WarehouseName");
				}
			}
		}
		
		/// <summary>
		/// Each flag is a non-nullable bool on a Bit NOT NULL column, so a new object starts with
		/// all five false, and that is what is inserted unless they are set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Enable", DbType="Bit NOT NULL")]
		public bool Enable
		{
			get
			{
				return this._Enable;
			}
			set
			{
				// Assigning the value a flag already holds is silent; only a real flip from false
				// to true or back raises the two events.
				if ((this._Enable != value))
				{
					this.SendPropertyChanging();
					this._Enable = value;
					this.SendPropertyChanged("Enable");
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
					this.SendPropertyChanging();
					this._BatchEnable = value;
					this.SendPropertyChanged("BatchEnable");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Asset", DbType="Bit NOT NULL")]
		public bool Asset
		{
			get
			{
				return this._Asset;
			}
			set
			{
				if ((this._Asset != value))
				{
					this.SendPropertyChanging();
					this._Asset = value;
					this.SendPropertyChanged("Asset");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Proxy", DbType="Bit NOT NULL")]
		public bool Proxy
		{
			get
			{
				return this._Proxy;
			}
			set
			{
				if ((this._Proxy != value))
				{
					this.SendPropertyChanging();
					this._Proxy = value;
					this.SendPropertyChanged("Proxy");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InCost", DbType="Bit NOT NULL")]
		public bool InCost
		{
			get
			{
				return this._InCost;
			}
			set
			{
				if ((this._InCost != value))
				{
					this.SendPropertyChanging();
					this._InCost = value;
					this.SendPropertyChanged("InCost");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERName", DbType="NVarChar(50)")]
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
		/// A non-nullable DateTime defaults to DateTime.MinValue in year 1, which lies outside SQL
		/// Server's DateTime range starting in 1753, so MTIME must be set before insert.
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
					this.SendPropertyChanging();
					this._MTIME = value;
					this.SendPropertyChanged("MTIME");
				}
			}
		}
		
		/// <summary>
		/// Mapped to VarChar rather than NVarChar like the other text columns, so WorkPoint is
		/// stored as code-page text, not full Unicode.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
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
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Protected virtual so a subclass can change how notification is sent; with no handler
		/// attached it does nothing.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates new args on every call with the setter's name string, which must match the
		/// property name for listeners keyed on it.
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
