/*
 * Maps one row of dbo.NORVAREX_HGLog for LINQ to SQL: a string key, an optional time, two
 * unbounded text columns and three short text columns. Each column sits behind a property whose
 * setter skips equal values. Otherwise the setter calls its Changing hook, raises
 * PropertyChanging, stores the value, raises PropertyChanged and calls its Changed hook. Only ID
 * is required; every other column accepts NULL.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.NORVAREX_HGLog")]
	public partial class NORVAREX_HGLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// This single args object is shared and has an empty name, so PropertyChanging never says
		/// which column is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _ID;
		
		/// <summary>
		/// Nullable here, so a new object leaves the column NULL instead of holding
		/// DateTime.MinValue.
		/// </summary>
		private System.Nullable<System.DateTime> _MTIME;
		
		/// <summary>
		/// InputJSON and ReturnResult map to NVarChar(MAX), so they take text of any length up to
		/// the SQL Server limit without truncation.
		/// </summary>
		private string _InputJSON;
		
		private string _ReturnResult;
		
		/// <summary>
		/// These three columns are short: WorkPoint holds at most 10 characters, and MUSER and
		/// MUSERNAME 20 each. Longer values do not fit when submitted.
		/// </summary>
		private string _WorkPoint;
		
		private string _MUSER;
		
		private string _MUSERNAME;
		
    #region Extensibility Method Definitions
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnIDChanging(string value);
    partial void OnIDChanged();
    partial void OnMTIMEChanging(System.Nullable<System.DateTime> value);
    partial void OnMTIMEChanged();
    partial void OnInputJSONChanging(string value);
    partial void OnInputJSONChanged();
    partial void OnReturnResultChanging(string value);
    partial void OnReturnResultChanged();
    partial void OnWorkPointChanging(string value);
    partial void OnWorkPointChanged();
    partial void OnMUSERChanging(string value);
    partial void OnMUSERChanged();
    partial void OnMUSERNAMEChanging(string value);
    partial void OnMUSERNAMEChanged();
    #endregion
		
		public NORVAREX_HGLog()
		{
			// This is the only step at construction; every field stays null until assigned or
			// loaded.
			OnCreated();
		}
		
		/// <summary>
		/// The primary key and the only NOT NULL column. A null here blocks the insert, and its
		/// value addresses the row in updates and deletes.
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
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime")]
		public System.Nullable<System.DateTime> MTIME
		{
			get
			{
				return this._MTIME;
			}
			set
			{
				// This is a lifted comparison: assigning null when MTIME is already null is
				// skipped, while any time over null counts as a change.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputJSON", DbType="NVarChar(MAX)")]
		public string InputJSON
		{
			get
			{
				return this._InputJSON;
			}
			set
			{
				if ((this._InputJSON != value))
				{
					this.OnInputJSONChanging(value);
					this.SendPropertyChanging();
					this._InputJSON = value;
					this.SendPropertyChanged("InputJSON");
					this.OnInputJSONChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReturnResult", DbType="NVarChar(MAX)")]
		public string ReturnResult
		{
			get
			{
				return this._ReturnResult;
			}
			set
			{
				if ((this._ReturnResult != value))
				{
					this.OnReturnResultChanging(value);
					this.SendPropertyChanging();
					this._ReturnResult = value;
					this.SendPropertyChanged("ReturnResult");
					this.OnReturnResultChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(10)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSER", DbType="NVarChar(20)")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MUSERNAME", DbType="NVarChar(20)")]
		public string MUSERNAME
		{
			get
			{
				return this._MUSERNAME;
			}
			set
			{
				if ((this._MUSERNAME != value))
				{
					this.OnMUSERNAMEChanging(value);
					this.SendPropertyChanging();
					this._MUSERNAME = value;
					this.SendPropertyChanged("MUSERNAME");
					this.OnMUSERNAMEChanged();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Does nothing without subscribers, and always sends the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Sends the name given by the setter, so each literal there must match its property.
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
