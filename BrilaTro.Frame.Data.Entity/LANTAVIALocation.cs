/*
 * Maps each row of the dbo.LANTAVIALocation table to an object for LINQ to SQL. Each object holds
 * a location's code, name, WHID, placement fields (Region, Row, GoodsShelf, Tier, Grid) and the
 * MUSER/MTIME audit columns. Every setter first compares the new value with its field and returns
 * without events when they are equal. Otherwise it raises PropertyChanging, stores the value, then
 * raises PropertyChanged with the property's name. A DataContext or binding that subscribes
 * therefore sees each real change once, with the old value still in place during the first event.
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
	/// Only members carrying a Column attribute below are read from or written to this table, so a
	/// property added without one is never loaded or saved.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIALocation")]
	public class LANTAVIALocation : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event of
		/// every LANTAVIALocation, so a listener cannot tell from that event which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private string _ID;

		private string _LocationCode;

		private string _LocationName;

		private string _WHID;

		private string _MUSER;

		private string _MUSERName;

		private System.DateTime _MTIME;

		private string _WorkPoint;

		private string _EATTRIBUTE1;

		private string _Region;

		private string _Row;

		private string _GoodsShelf;

		private string _Tier;

		private string _Grid;
		
		public LANTAVIALocation()
		{
		}
		
		/// <summary>
		/// ID is the sole primary key, so row identity rests on it, and LINQ to SQL does not let a
		/// tracked object's key member be changed.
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
				// String != compares contents ordinally, so assigning "A01" over an existing "A01"
				// raises no events and marks nothing as modified.
				if ((this._ID != value))
				{
					// The changing notice must fire before the field is overwritten so a tracking
					// listener can still read the old value; every setter keeps this same order.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LocationCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string LocationCode
		{
			get
			{
				return this._LocationCode;
			}
			set
			{
				if ((this._LocationCode != value))
				{
					this.SendPropertyChanging();
					this._LocationCode = value;
					this.SendPropertyChanged("LocationCode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LocationName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string LocationName
		{
			get
			{
				return this._LocationName;
			}
			set
			{
				if ((this._LocationName != value))
				{
					this.SendPropertyChanging();
					this._LocationName = value;
					this.SendPropertyChanged("LocationName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string WHID
		{
			get
			{
				return this._WHID;
			}
			set
			{
				if ((this._WHID != value))
				{
					this.SendPropertyChanging();
					this._WHID = value;
					this.SendPropertyChanged("WHID");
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
		
		/// <summary>
		/// Unlike MUSER, MUSERName has neither NOT NULL nor CanBeNull=false, so null is accepted in
		/// both the object and the column.
		/// </summary>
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
		/// MTIME is a non-nullable DateTime, so a new object starts at DateTime.MinValue in year 1,
		/// while SQL Server's DateTime type begins in 1753; MTIME must be set before the row is
		/// inserted.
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
		/// WorkPoint maps to VarChar rather than NVarChar, so the column holds code-page text
		/// rather than full Unicode.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Region", DbType="NVarChar(50)")]
		public string Region
		{
			get
			{
				return this._Region;
			}
			set
			{
				if ((this._Region != value))
				{
					this.SendPropertyChanging();
					this._Region = value;
					this.SendPropertyChanged("Region");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Row", DbType="NVarChar(50)")]
		public string Row
		{
			get
			{
				return this._Row;
			}
			set
			{
				if ((this._Row != value))
				{
					this.SendPropertyChanging();
					this._Row = value;
					this.SendPropertyChanged("Row");
				}
			}
		}
		
		/// <summary>
		/// Name sets the database column to "GoodsShelf " with a trailing space, and generated SQL
		/// uses that exact spelling, so it has to match the table and must be kept if the property
		/// is renamed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="GoodsShelf ", Storage="_GoodsShelf", DbType="NVarChar(50)")]
		public string GoodsShelf
		{
			get
			{
				return this._GoodsShelf;
			}
			set
			{
				if ((this._GoodsShelf != value))
				{
					this.SendPropertyChanging();
					this._GoodsShelf = value;
					this.SendPropertyChanged("GoodsShelf");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Tier", DbType="NVarChar(50)")]
		public string Tier
		{
			get
			{
				return this._Tier;
			}
			set
			{
				if ((this._Tier != value))
				{
					this.SendPropertyChanging();
					this._Tier = value;
					this.SendPropertyChanged("Tier");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Grid", DbType="NVarChar(50)")]
		public string Grid
		{
			get
			{
				return this._Grid;
			}
			set
			{
				if ((this._Grid != value))
				{
					this.SendPropertyChanging();
					this._Grid = value;
					this.SendPropertyChanged("Grid");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Protected virtual so a subclass can change how notification is sent; the null check
		/// means nothing happens, and no exception is thrown, when no handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates fresh args for each call, carrying the name the setter passes, so that string
		/// must match the property name for listeners that filter on it.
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
