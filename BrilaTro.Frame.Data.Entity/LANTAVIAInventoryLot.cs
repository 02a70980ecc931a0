/*
 * Maps one row of dbo.LANTAVIAInventoryLot, which holds a lot's item code, production and expiration
 * dates, quantity, optional amount, type and print history. LotNo is the only primary key, so LINQ
 * to SQL identifies and caches lots by lot number. ID is an ordinary required column that this
 * mapping does not keep unique. Setters follow the compare, PropertyChanging, store,
 * PropertyChanged order and skip both events on an equal value. Fields named in Storage are
 * written directly when rows load, bypassing the setters.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// 批次库存
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAInventoryLot")]
	public class LANTAVIAInventoryLot : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One args object for the whole class, passed on every PropertyChanging raise. Handlers
		/// cannot tell from it which column is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _ID;

		private string _LotNo;
		
		private string _InvCode;
		
		private System.DateTime _ProductDate;
		
		private System.DateTime _ExpirationDate;
		
		private decimal _Quantity;
		
		private System.Nullable<decimal> _Amount;
		
		private string _ExtensionID;
		
		private string _Type;
		
		private System.Nullable<int> _PrintTimes;
		
		private string _LastPrintUser;
		
		private System.Nullable<System.DateTime> _LastPrintTime;
		
		private string _MUSER;
		
		private string _MUSERName;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		private string _EATTRIBUTE1;

		#region 构造函数

		/// <summary>
		/// Fields start at their defaults: null strings, zero Quantity, and default(DateTime) for
		/// ProductDate, ExpirationDate and MTIME. The datetime columns do not accept that default,
		/// so all three must be set before insert.
		/// </summary>
		public LANTAVIAInventoryLot()
		{
		}

		#endregion

		#region 属性

		/// <summary>
		/// Required but not part of the key. As far as this mapping goes, two lots may share an ID,
		/// and LINQ to SQL's identity cache does not use it.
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
		/// The identity column. LINQ to SQL does not allow it to change on an object a DataContext
		/// already tracks, and two objects with the same LotNo resolve to one cached entity within
		/// a context.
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
		/// SQL datetime, so sub-millisecond parts round to steps of roughly three milliseconds on
		/// save. A time ending in .001 seconds reads back as .000.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductDate", DbType="DateTime NOT NULL")]
		public System.DateTime ProductDate
		{
			get
			{
				return this._ProductDate;
			}
			set
			{
				if ((this._ProductDate != value))
				{
					this.SendPropertyChanging();
					this._ProductDate = value;
					this.SendPropertyChanged("ProductDate");
				}
			}
		}
		
		/// <summary>
		/// Neither setter compares this with ProductDate, so an expiration earlier than production
		/// is stored as given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExpirationDate", DbType="DateTime NOT NULL")]
		public System.DateTime ExpirationDate
		{
			get
			{
				return this._ExpirationDate;
			}
			set
			{
				if ((this._ExpirationDate != value))
				{
					this.SendPropertyChanging();
					this._ExpirationDate = value;
					this.SendPropertyChanged("ExpirationDate");
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6): twelve digits before the point and six after. Because decimal equality
		/// ignores scale, assigning 5.00 over a stored 5.0 leaves 5.0 in place and raises nothing.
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
					this.SendPropertyChanging();
					this._Quantity = value;
					this.SendPropertyChanged("Quantity");
				}
			}
		}
		
		/// <summary>
		/// Nullable, so null and 0 are distinct values. Changing null to 0 counts as a change and
		/// raises both events.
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
					this.SendPropertyChanging();
					this._Amount = value;
					this.SendPropertyChanged("Amount");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExtensionID", DbType="NVarChar(100)")]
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
		
		/// <summary>
		/// Required text up to 50 characters. A null here makes the insert fail in the database.
		/// </summary>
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
		
		/// <summary>
		/// Nullable int, so a lot can hold null instead of 0. Code adding to it must handle null
		/// first, because null plus one stays null in C# lifted arithmetic.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PrintTimes", DbType="Int")]
		public System.Nullable<int> PrintTimes
		{
			get
			{
				return this._PrintTimes;
			}
			set
			{
				if ((this._PrintTimes != value))
				{
					this.SendPropertyChanging();
					this._PrintTimes = value;
					this.SendPropertyChanged("PrintTimes");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastPrintUser", DbType="NVarChar(50)")]
		public string LastPrintUser
		{
			get
			{
				return this._LastPrintUser;
			}
			set
			{
				if ((this._LastPrintUser != value))
				{
					this.SendPropertyChanging();
					this._LastPrintUser = value;
					this.SendPropertyChanged("LastPrintUser");
				}
			}
		}
		
		/// <summary>
		/// Nullable datetime, rounded to about three-millisecond steps like the other datetime
		/// columns. Setting null clears it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastPrintTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastPrintTime
		{
			get
			{
				return this._LastPrintTime;
			}
			set
			{
				if ((this._LastPrintTime != value))
				{
					this.SendPropertyChanging();
					this._LastPrintTime = value;
					this.SendPropertyChanged("LastPrintTime");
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
		
		/// <summary>
		/// Required datetime, unlike the nullable DateTime2(7) MTIME of LANTAVIAWareHouseLotInfoLog. The
		/// default value must be replaced before insert, and the stored time is rounded as
		/// described for ProductDate.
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
		#endregion
		#region INotifyPropertyChanged事件
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called by each setter before its field is written. A derived class may override it, but
		/// if it drops the base call, no PropertyChanging events reach subscribers.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Creates fresh args carrying the literal name from the setter. Listeners match on that
		/// string, so it must stay equal to the property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		
	}
}
