/*
 * Maps one row of the dbo.LANTAVIAInventoryAge table to a LINQ to SQL entity. Each column is
 * exposed through a property whose setter does nothing if the new value equals the current one.
 * Otherwise the setter raises PropertyChanging, stores the value in its backing field, then raises
 * PropertyChanged with the property name. This lets a change tracker record the entity before an
 * edit and learn afterwards which member changed.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace BrilaTro.Frame.Data.Entity
{
	/// <summary>
	/// Because each ColumnAttribute names a Storage field, rows loaded from the database fill the
	/// fields directly, so materialization raises no change events.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAInventoryAge")]
	public class LANTAVIAInventoryAge : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging call, so a
		/// changing handler cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _ID;
		
		private string _MonthDate;
		
		private string _AgeType;
		
		private decimal _Quantity;
		
		private System.Nullable<int> _EATTRIBUTE1;
		
		private string _EATTRIBUTE2;
		
		private System.DateTime _MTIME;
		
		private string _WorkPoint;
		
		public LANTAVIAInventoryAge()
		{
		}

		/// <summary>
		/// ID is the primary key, so it is the value that identifies this row when the entity is
		/// updated or deleted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="NVarChar(40) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// String == compares by value, so assigning an equal string raises no events.
				if ((this._ID != value))
				{
					// Changing fires before the field is written and Changed after it, so
					// listeners see the old value first and then the new one.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MonthDate", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string MonthDate
		{
			get
			{
				return this._MonthDate;
			}
			set
			{
				if ((this._MonthDate != value))
				{
					this.SendPropertyChanging();
					this._MonthDate = value;
					this.SendPropertyChanged("MonthDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AgeType", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
		public string AgeType
		{
			get
			{
				return this._AgeType;
			}
			set
			{
				if ((this._AgeType != value))
				{
					this.SendPropertyChanging();
					this._AgeType = value;
					this.SendPropertyChanged("AgeType");
				}
			}
		}
		
		/// <summary>
		/// Decimal(16,4) keeps four digits after the point and at most twelve before it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Quantity", DbType="Decimal(16,4) NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="Int")]
		public System.Nullable<int> EATTRIBUTE1
		{
			get
			{
				return this._EATTRIBUTE1;
			}
			set
			{
				// The lifted comparison treats null and 5 as different but null and null as equal,
				// so moving to or from null raises events.
				if ((this._EATTRIBUTE1 != value))
				{
					this.SendPropertyChanging();
					this._EATTRIBUTE1 = value;
					this.SendPropertyChanged("EATTRIBUTE1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE2", DbType="NVarChar(40)")]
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
					this.SendPropertyChanging();
					this._EATTRIBUTE2 = value;
					this.SendPropertyChanged("EATTRIBUTE2");
				}
			}
		}
		
		/// <summary>
		/// A new instance holds DateTime.MinValue here until set, which is below the earliest date
		/// a SQL DateTime column accepts.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(40) NOT NULL", CanBeNull=false)]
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

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
 				this.PropertyChanging(this, emptyChangingEventArgs); 
			}
		}
		
		/// <summary>
		/// Unlike the changing event, each call builds new arguments carrying the property name.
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
