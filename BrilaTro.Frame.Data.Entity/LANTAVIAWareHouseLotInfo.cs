/*
 * Maps each row of dbo.LANTAVIAWareHouseLotInfo to an object for LINQ to SQL. Each object records
 * a lot's warehouse code, location code, InvCode, Quantity, LockQuantity, InDate and audit
 * columns. Every setter compares the new value with its field and acts only when they differ: it
 * raises PropertyChanging, stores the value, then raises PropertyChanged with the property name. A
 * tracking DataContext or a binding therefore sees each real change exactly once, and sees it
 * before the old value is lost.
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
	/// Only properties with a Column attribute below take part in queries, inserts and updates
	/// against this table.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAWareHouseLotInfo")]
	public class LANTAVIAWareHouseLotInfo : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single static instance with an empty name is reused for every PropertyChanging event,
		/// so that event never says which property changes.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private string _ID;

		private string _LotNo;

		private string _WarehouseCode;

		private string _LocationCode;

		private string _InvCode;

		private decimal _Quantity;

		private System.Nullable<System.DateTime> _InDate;
		
		private decimal _LockQuantity;

		private string _MUSER;

		private string _MUSERName;

		private System.Nullable<System.DateTime> _MTIME;

		private string _WorkPoint;

		private string _EATTRIBUTE1;
		
		public LANTAVIAWareHouseLotInfo()
		{
		}
		
		/// <summary>
		/// Here ID is a required column but not the primary key; row identity comes from LotNo
		/// instead.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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
		/// LotNo is the sole primary key, so two objects with the same LotNo stand for one row, and
		/// LINQ to SQL rejects a change to this member on a tracked object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LotNo", DbType="NVarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string LotNo
		{
			get
			{
				return this._LotNo;
			}
			set
			{
				if ((this._LotNo != value))
				{
					this.SendPropertyChanging();
					this._LotNo = value;
					this.SendPropertyChanged("LotNo");
				}
			}
		}
		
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
		/// Decimal(18,6) keeps six fractional digits and at most twelve integer digits, so a value
		/// such as 2.1234567 cannot be stored exactly.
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
				// Decimal != compares numeric value, not scale, so setting 5.0 over a stored 5.00
				// raises no events.
				if ((this._Quantity != value))
				{
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		/// <summary>
		/// InDate is nullable and maps to DateTime2(7), which covers the whole .NET DateTime range,
		/// so both null and DateTime.MinValue can be stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InDate", DbType="DateTime2(7)")]
		public System.Nullable<System.DateTime> InDate
		{
			get
			{
				return this._InDate;
			}
			set
			{
				// Lifted comparison treats two nulls as equal and null against any date as
				// different, so clearing a set date or filling a cleared one both raise the
				// events.
				if ((this._InDate != value))
				{
					this.SendPropertyChanging();
					this._InDate = value;
					this.SendPropertyChanged("InDate");
				}
			}
		}
		
		/// <summary>
		/// LockQuantity shares Quantity's Decimal(18,6) type and NOT NULL rule; a new object starts
		/// with both at 0, and that is what is inserted if neither is set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LockQuantity", DbType="Decimal(18,6) NOT NULL")]
		public decimal LockQuantity
		{
			get
			{
				return this._LockQuantity;
			}
			set
			{
				if ((this._LockQuantity != value))
				{
					this.SendPropertyChanging();
					this._LockQuantity = value;
					this.SendPropertyChanged("LockQuantity");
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
		/// Here MUSERName is NOT NULL with CanBeNull=false, unlike the nullable MUSERName of the
		/// location and warehouse entities, so it needs a value before insert.
		/// </summary>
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
		
		/// <summary>
		/// MTIME is a nullable DateTime2(7) in this table rather than the non-null DateTime of the
		/// other two entities, so a row may be saved with it left null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime2(7)")]
		public System.Nullable<System.DateTime> MTIME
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
		/// Runs before each store with the shared empty-name args, and only when a handler is
		/// attached.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Each call allocates new args with the name the setter passes, and that string must match
		/// the property name for listeners that filter on it.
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
