/*
 * Maps one row of dbo.Sys_SRM_ItemsDetail for LINQ to SQL. Every column has a backing field and a
 * property whose ColumnAttribute carries the SQL type, and only F_Id is NOT NULL and the primary
 * key. Every setter follows one sequence: skip an equal value, call the Changing hook, raise
 * PropertyChanging, store, raise PropertyChanged with the name, then call the Changed hook. That
 * order lets a tracking DataContext see each edit before the field is overwritten. All text
 * columns are VarChar, and flags, counters and times are nullable, so a fresh object maps to a row
 * that is NULL everywhere except the key.
 */
namespace BrilaTro.Frame.Data.Entity
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Sys_SRM_ItemsDetail")]
	public partial class Sys_SRM_ItemsDetail : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by all instances with an empty property name, so the changing event identifies
		/// only the object, never the column.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Key field. It is null after construction and must be assigned before insert, because the
		/// column is NOT NULL.
		/// </summary>
		private string _F_Id;
		
		/// <summary>
		/// F_ItemId and F_ParentId are plain strings. No association is mapped for them, so nothing
		/// here loads or checks the rows they name.
		/// </summary>
		private string _F_ItemId;
		
		private string _F_ParentId;
		
		private string _F_ItemCode;
		
		private string _F_ItemName;
		
		/// <summary>
		/// Up to 500 non-Unicode characters, ten times the limit of the name and code columns.
		/// </summary>
		private string _F_SimpleSpelling;
		
		/// <summary>
		/// A nullable Bit gives three states (true, false and null), so code reading this flag or
		/// the other two must decide how null counts.
		/// </summary>
		private System.Nullable<bool> _F_IsDefault;
		
		/// <summary>
		/// Null means no value is stored, which is distinct from 0; the same applies to F_SortCode.
		/// </summary>
		private System.Nullable<int> _F_Layers;
		
		private System.Nullable<int> _F_SortCode;
		
		private System.Nullable<bool> _F_DeleteMark;
		
		private System.Nullable<bool> _F_EnabledMark;
		
		private string _F_Description;
		
		/// <summary>
		/// All creation, modification and deletion times are nullable, so unlike a non-nullable
		/// DateTime they start as NULL rather than DateTime.MinValue.
		/// </summary>
		private System.Nullable<System.DateTime> _F_CreatorTime;
		
		private string _F_CreatorUserId;
		
		private System.Nullable<System.DateTime> _F_LastModifyTime;
		
		private string _F_LastModifyUserId;
		
		private System.Nullable<System.DateTime> _F_DeleteTime;
		
		private string _F_DeleteUserId;
		
		/// <summary>
		/// F_Define1 to F_Define4 each allow 150 non-Unicode characters.
		/// </summary>
		private string _F_Define1;
		
		private string _F_Define2;
		
		private string _F_Define3;
		
		private string _F_Define4;
		
    #region Extensibility Method Definitions
    /// <summary>
    /// These hooks have no bodies here, so they and their calls compile away unless implemented.
    /// LINQ to SQL calls OnLoaded after materializing a row and OnValidate before submitting one.
    /// </summary>
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    /// <summary>
    /// The Changing hook receives the new value while the field still holds the old one; the
    /// Changed hook runs after storage and after PropertyChanged.
    /// </summary>
    partial void OnF_IdChanging(string value);
    partial void OnF_IdChanged();
    partial void OnF_ItemIdChanging(string value);
    partial void OnF_ItemIdChanged();
    partial void OnF_ParentIdChanging(string value);
    partial void OnF_ParentIdChanged();
    partial void OnF_ItemCodeChanging(string value);
    partial void OnF_ItemCodeChanged();
    partial void OnF_ItemNameChanging(string value);
    partial void OnF_ItemNameChanged();
    partial void OnF_SimpleSpellingChanging(string value);
    partial void OnF_SimpleSpellingChanged();
    partial void OnF_IsDefaultChanging(System.Nullable<bool> value);
    partial void OnF_IsDefaultChanged();
    partial void OnF_LayersChanging(System.Nullable<int> value);
    partial void OnF_LayersChanged();
    partial void OnF_SortCodeChanging(System.Nullable<int> value);
    partial void OnF_SortCodeChanged();
    partial void OnF_DeleteMarkChanging(System.Nullable<bool> value);
    partial void OnF_DeleteMarkChanged();
    partial void OnF_EnabledMarkChanging(System.Nullable<bool> value);
    partial void OnF_EnabledMarkChanged();
    partial void OnF_DescriptionChanging(string value);
    partial void OnF_DescriptionChanged();
    partial void OnF_CreatorTimeChanging(System.Nullable<System.DateTime> value);
    partial void OnF_CreatorTimeChanged();
    partial void OnF_CreatorUserIdChanging(string value);
    partial void OnF_CreatorUserIdChanged();
    partial void OnF_LastModifyTimeChanging(System.Nullable<System.DateTime> value);
    partial void OnF_LastModifyTimeChanged();
    partial void OnF_LastModifyUserIdChanging(string value);
    partial void OnF_LastModifyUserIdChanged();
    partial void OnF_DeleteTimeChanging(System.Nullable<System.DateTime> value);
    partial void OnF_DeleteTimeChanged();
    partial void OnF_DeleteUserIdChanging(string value);
    partial void OnF_DeleteUserIdChanged();
    partial void OnF_Define1Changing(string value);
    partial void OnF_Define1Changed();
    partial void OnF_Define2Changing(string value);
    partial void OnF_Define2Changed();
    partial void OnF_Define3Changing(string value);
    partial void OnF_Define3Changed();
    partial void OnF_Define4Changing(string value);
    partial void OnF_Define4Changed();
    #endregion
		
		public Sys_SRM_ItemsDetail()
		{
			// This is the only step at construction, so every field keeps its default of null
			// until assigned or loaded.
			OnCreated();
		}
		
		/// <summary>
		/// The only column declared NOT NULL with CanBeNull=false. As primary key, its value
		/// addresses the row in updates and deletes.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Id", DbType="VarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string F_Id
		{
			get
			{
				return this._F_Id;
			}
			set
			{
				// String comparison is by content, so reassigning an equal key raises no events.
				if ((this._F_Id != value))
				{
					this.OnF_IdChanging(value);
					// Raised before the store so a tracker can still capture the original key.
					this.SendPropertyChanging();
					this._F_Id = value;
					this.SendPropertyChanged("F_Id");
					this.OnF_IdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_ItemId", DbType="VarChar(50)")]
		public string F_ItemId
		{
			get
			{
				return this._F_ItemId;
			}
			set
			{
				if ((this._F_ItemId != value))
				{
					this.OnF_ItemIdChanging(value);
					this.SendPropertyChanging();
					this._F_ItemId = value;
					this.SendPropertyChanged("F_ItemId");
					this.OnF_ItemIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_ParentId", DbType="VarChar(50)")]
		public string F_ParentId
		{
			get
			{
				return this._F_ParentId;
			}
			set
			{
				if ((this._F_ParentId != value))
				{
					this.OnF_ParentIdChanging(value);
					this.SendPropertyChanging();
					this._F_ParentId = value;
					this.SendPropertyChanged("F_ParentId");
					this.OnF_ParentIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_ItemCode", DbType="VarChar(50)")]
		public string F_ItemCode
		{
			get
			{
				return this._F_ItemCode;
			}
			set
			{
				if ((this._F_ItemCode != value))
				{
					this.OnF_ItemCodeChanging(value);
					this.SendPropertyChanging();
					this._F_ItemCode = value;
					this.SendPropertyChanged("F_ItemCode");
					this.OnF_ItemCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// Item names hold at most 50 non-Unicode characters. Text outside the database code page
		/// may not be stored as entered.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_ItemName", DbType="VarChar(50)")]
		public string F_ItemName
		{
			get
			{
				return this._F_ItemName;
			}
			set
			{
				if ((this._F_ItemName != value))
				{
					this.OnF_ItemNameChanging(value);
					this.SendPropertyChanging();
					this._F_ItemName = value;
					this.SendPropertyChanged("F_ItemName");
					this.OnF_ItemNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_SimpleSpelling", DbType="VarChar(500)")]
		public string F_SimpleSpelling
		{
			get
			{
				return this._F_SimpleSpelling;
			}
			set
			{
				if ((this._F_SimpleSpelling != value))
				{
					this.OnF_SimpleSpellingChanging(value);
					this.SendPropertyChanging();
					this._F_SimpleSpelling = value;
					this.SendPropertyChanged("F_SimpleSpelling");
					this.OnF_SimpleSpellingChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_IsDefault", DbType="Bit")]
		public System.Nullable<bool> F_IsDefault
		{
			get
			{
				return this._F_IsDefault;
			}
			set
			{
				// This is a lifted comparison: false over null counts as a change, while null over
				// null is skipped.
				if ((this._F_IsDefault != value))
				{
					this.OnF_IsDefaultChanging(value);
					this.SendPropertyChanging();
					this._F_IsDefault = value;
					this.SendPropertyChanged("F_IsDefault");
					this.OnF_IsDefaultChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Layers", DbType="Int")]
		public System.Nullable<int> F_Layers
		{
			get
			{
				return this._F_Layers;
			}
			set
			{
				// 0 over null is a change, so clearing a layer count to null and setting it to 0
				// are distinct edits.
				if ((this._F_Layers != value))
				{
					this.OnF_LayersChanging(value);
					this.SendPropertyChanging();
					this._F_Layers = value;
					this.SendPropertyChanged("F_Layers");
					this.OnF_LayersChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_SortCode", DbType="Int")]
		public System.Nullable<int> F_SortCode
		{
			get
			{
				return this._F_SortCode;
			}
			set
			{
				if ((this._F_SortCode != value))
				{
					this.OnF_SortCodeChanging(value);
					this.SendPropertyChanging();
					this._F_SortCode = value;
					this.SendPropertyChanged("F_SortCode");
					this.OnF_SortCodeChanged();
				}
			}
		}
		
		/// <summary>
		/// Setting this flag only changes the column value; no code here filters or removes rows by
		/// it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_DeleteMark", DbType="Bit")]
		public System.Nullable<bool> F_DeleteMark
		{
			get
			{
				return this._F_DeleteMark;
			}
			set
			{
				if ((this._F_DeleteMark != value))
				{
					this.OnF_DeleteMarkChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteMark = value;
					this.SendPropertyChanged("F_DeleteMark");
					this.OnF_DeleteMarkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_EnabledMark", DbType="Bit")]
		public System.Nullable<bool> F_EnabledMark
		{
			get
			{
				return this._F_EnabledMark;
			}
			set
			{
				if ((this._F_EnabledMark != value))
				{
					this.OnF_EnabledMarkChanging(value);
					this.SendPropertyChanging();
					this._F_EnabledMark = value;
					this.SendPropertyChanged("F_EnabledMark");
					this.OnF_EnabledMarkChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Description", DbType="VarChar(500)")]
		public string F_Description
		{
			get
			{
				return this._F_Description;
			}
			set
			{
				if ((this._F_Description != value))
				{
					this.OnF_DescriptionChanging(value);
					this.SendPropertyChanging();
					this._F_Description = value;
					this.SendPropertyChanged("F_Description");
					this.OnF_DescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_CreatorTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> F_CreatorTime
		{
			get
			{
				return this._F_CreatorTime;
			}
			set
			{
				// DateTime equality compares ticks and ignores Kind, so the same clock value
				// assigned with a different Kind counts as unchanged and raises nothing.
				if ((this._F_CreatorTime != value))
				{
					this.OnF_CreatorTimeChanging(value);
					this.SendPropertyChanging();
					this._F_CreatorTime = value;
					this.SendPropertyChanged("F_CreatorTime");
					this.OnF_CreatorTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_CreatorUserId", DbType="VarChar(50)")]
		public string F_CreatorUserId
		{
			get
			{
				return this._F_CreatorUserId;
			}
			set
			{
				if ((this._F_CreatorUserId != value))
				{
					this.OnF_CreatorUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_CreatorUserId = value;
					this.SendPropertyChanged("F_CreatorUserId");
					this.OnF_CreatorUserIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_LastModifyTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> F_LastModifyTime
		{
			get
			{
				return this._F_LastModifyTime;
			}
			set
			{
				if ((this._F_LastModifyTime != value))
				{
					this.OnF_LastModifyTimeChanging(value);
					this.SendPropertyChanging();
					this._F_LastModifyTime = value;
					this.SendPropertyChanged("F_LastModifyTime");
					this.OnF_LastModifyTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_LastModifyUserId", DbType="VarChar(50)")]
		public string F_LastModifyUserId
		{
			get
			{
				return this._F_LastModifyUserId;
			}
			set
			{
				if ((this._F_LastModifyUserId != value))
				{
					this.OnF_LastModifyUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_LastModifyUserId = value;
					this.SendPropertyChanged("F_LastModifyUserId");
					this.OnF_LastModifyUserIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_DeleteTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> F_DeleteTime
		{
			get
			{
				return this._F_DeleteTime;
			}
			set
			{
				if ((this._F_DeleteTime != value))
				{
					this.OnF_DeleteTimeChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteTime = value;
					this.SendPropertyChanged("F_DeleteTime");
					this.OnF_DeleteTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_DeleteUserId", DbType="VarChar(50)")]
		public string F_DeleteUserId
		{
			get
			{
				return this._F_DeleteUserId;
			}
			set
			{
				if ((this._F_DeleteUserId != value))
				{
					this.OnF_DeleteUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteUserId = value;
					this.SendPropertyChanged("F_DeleteUserId");
					this.OnF_DeleteUserIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Free-form VarChar(150) column with the same setter sequence as the others; values longer
		/// than 150 characters do not fit when submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Define1", DbType="VarChar(150)")]
		public string F_Define1
		{
			get
			{
				return this._F_Define1;
			}
			set
			{
				if ((this._F_Define1 != value))
				{
					this.OnF_Define1Changing(value);
					this.SendPropertyChanging();
					this._F_Define1 = value;
					this.SendPropertyChanged("F_Define1");
					this.OnF_Define1Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Define2", DbType="VarChar(150)")]
		public string F_Define2
		{
			get
			{
				return this._F_Define2;
			}
			set
			{
				if ((this._F_Define2 != value))
				{
					this.OnF_Define2Changing(value);
					this.SendPropertyChanging();
					this._F_Define2 = value;
					this.SendPropertyChanged("F_Define2");
					this.OnF_Define2Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Define3", DbType="VarChar(150)")]
		public string F_Define3
		{
			get
			{
				return this._F_Define3;
			}
			set
			{
				if ((this._F_Define3 != value))
				{
					this.OnF_Define3Changing(value);
					this.SendPropertyChanging();
					this._F_Define3 = value;
					this.SendPropertyChanged("F_Define3");
					this.OnF_Define3Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Define4", DbType="VarChar(150)")]
		public string F_Define4
		{
			get
			{
				return this._F_Define4;
			}
			set
			{
				if ((this._F_Define4 != value))
				{
					this.OnF_Define4Changing(value);
					this.SendPropertyChanging();
					this._F_Define4 = value;
					this.SendPropertyChanged("F_Define4");
					this.OnF_Define4Changed();
				}
			}
		}
		
		/// <summary>
		/// Raised from every setter before the store; it stays null until something subscribes.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual so a derived class can intercept. It does nothing without subscribers and always
		/// passes the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates fresh arguments carrying the literal name from the setter, which must match
		/// the property for bindings to refresh it.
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
