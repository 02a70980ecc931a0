/*
 * Maps rows of dbo.Sys_SRM_Items to Sys_SRM_Items objects for LINQ to SQL, with one private field
 * per column and a property whose ColumnAttribute gives its VarChar, Bit, Int or DateTime column
 * type. Each setter runs the same guarded sequence as ICSOApply: return on an equal value, call
 * the Changing hook, raise PropertyChanging, assign, raise PropertyChanged with the name, then
 * call the Changed hook. Apart from the key F_Id, every column is nullable, so a new object needs
 * only F_Id set before it can be inserted.
 */
namespace BrilaTro.Frame.Data.Entity {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;






	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Sys_SRM_Items")]
	public partial class Sys_SRM_Items : INotifyPropertyChanging, INotifyPropertyChanged
	{
	
		/// <summary>
		/// Shared empty-name args reused for every PropertyChanging raise; a listener cannot tell
		/// from them which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Fields are named as Storage in the column mappings, so loading a row writes them
		/// directly without running setters, hooks or events.
		/// </summary>
		private string _F_Id;
		
		private string _F_ParentId;
		
		private string _F_EnCode;
		
		private string _F_FullName;
		
		/// <summary>
		/// Nullable&lt;bool&gt; maps a Bit column that allows NULL, so the property has three
		/// states, and null, false and true are all distinct to the setter's != test.
		/// </summary>
		private System.Nullable<bool> _F_IsTree;
		
		private System.Nullable<int> _F_Layers;
		
		private System.Nullable<int> _F_SortCode;
		
		private System.Nullable<bool> _F_DeleteMark;
		
		private System.Nullable<bool> _F_EnabledMark;
		
		private string _F_Description;
		
		/// <summary>
		/// Nullable DateTime fields start as null, so a new row carries no out-of-range default
		/// date into an insert.
		/// </summary>
		private System.Nullable<System.DateTime> _F_CreatorTime;
		
		private string _F_CreatorUserId;
		
		private System.Nullable<System.DateTime> _F_LastModifyTime;
		
		private string _F_LastModifyUserId;
		
		private System.Nullable<System.DateTime> _F_DeleteTime;
		
		private string _F_DeleteUserId;
		
		#region 可扩展性方法定义
		/// <summary>
		/// Optional hooks for another part of this partial class; any hook left without a body
		/// makes its calls do nothing, and a Changing hook runs before the field is updated so it
		/// can compare the incoming value with the current one.
		/// </summary>
		partial void OnCreated();
		partial void F_IdChanging(string value);
		partial void F_IdChanged();
		partial void F_ParentIdChanging(string value);
		partial void F_ParentIdChanged();
		partial void F_EnCodeChanging(string value);
		partial void F_EnCodeChanged();
		partial void F_FullNameChanging(string value);
		partial void F_FullNameChanged();
		partial void F_IsTreeChanging(System.Nullable<bool> value);
		partial void F_IsTreeChanged();
		partial void F_LayersChanging(System.Nullable<int> value);
		partial void F_LayersChanged();
		partial void F_SortCodeChanging(System.Nullable<int> value);
		partial void F_SortCodeChanged();
		partial void F_DeleteMarkChanging(System.Nullable<bool> value);
		partial void F_DeleteMarkChanged();
		partial void F_EnabledMarkChanging(System.Nullable<bool> value);
		partial void F_EnabledMarkChanged();
		partial void F_DescriptionChanging(string value);
		partial void F_DescriptionChanged();
		partial void F_CreatorTimeChanging(System.Nullable<System.DateTime> value);
		partial void F_CreatorTimeChanged();
		partial void F_CreatorUserIdChanging(string value);
		partial void F_CreatorUserIdChanged();
		partial void F_LastModifyTimeChanging(System.Nullable<System.DateTime> value);
		partial void F_LastModifyTimeChanged();
		partial void F_LastModifyUserIdChanging(string value);
		partial void F_LastModifyUserIdChanged();
		partial void F_DeleteTimeChanging(System.Nullable<System.DateTime> value);
		partial void F_DeleteTimeChanged();
		partial void F_DeleteUserIdChanging(string value);
		partial void F_DeleteUserIdChanged();
		#endregion
		
		/// <summary>
		/// Runs OnCreated for every construction, including objects LINQ to SQL creates before
		/// filling their fields from a row.
		/// </summary>
		public Sys_SRM_Items()
		{
			OnCreated();
		}
		
		/// <summary>
		/// F_Id is the primary key and identifies the object to the DataContext; as VarChar rather
		/// than NVarChar it is non-Unicode, so characters outside the column's code page may not be
		/// stored as given.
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
				// Ordinal string comparison: setting the same text does nothing, but changing null
				// to an empty string counts as a change and raises both events.
				if ((this._F_Id != value))
				{
					// The hook and PropertyChanging come before the assignment so a tracker still
					// sees the old value; PropertyChanged and the Changed hook follow it.
					this.F_IdChanging(value);
					this.SendPropertyChanging();
					this._F_Id = value;
					this.SendPropertyChanged("F_Id");
					this.F_IdChanged();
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
					this.F_ParentIdChanging(value);
					this.SendPropertyChanging();
					this._F_ParentId = value;
					this.SendPropertyChanged("F_ParentId");
					this.F_ParentIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_EnCode", DbType="VarChar(50)")]
		public string F_EnCode
		{
			get
			{
				return this._F_EnCode;
			}
			set
			{
				if ((this._F_EnCode != value))
				{
					this.F_EnCodeChanging(value);
					this.SendPropertyChanging();
					this._F_EnCode = value;
					this.SendPropertyChanged("F_EnCode");
					this.F_EnCodeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_FullName", DbType="VarChar(50)")]
		public string F_FullName
		{
			get
			{
				return this._F_FullName;
			}
			set
			{
				if ((this._F_FullName != value))
				{
					this.F_FullNameChanging(value);
					this.SendPropertyChanging();
					this._F_FullName = value;
					this.SendPropertyChanged("F_FullName");
					this.F_FullNameChanged();
				}
			}
		}
		
		/// <summary>
		/// With the field null, assigning false passes the != test because null differs from false,
		/// so both events fire; assigning null again fails the test and nothing is raised.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_IsTree", DbType="Bit")]
		public System.Nullable<bool> F_IsTree
		{
			get
			{
				return this._F_IsTree;
			}
			set
			{
				if ((this._F_IsTree != value))
				{
					this.F_IsTreeChanging(value);
					this.SendPropertyChanging();
					this._F_IsTree = value;
					this.SendPropertyChanged("F_IsTree");
					this.F_IsTreeChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable&lt;int&gt; comparison: 0 and null count as different, while two equal ints or
		/// two nulls count as equal and leave the field untouched.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_Layers", DbType="Int")]
		public System.Nullable<int> F_Layers
		{
			get
			{
				return this._F_Layers;
			}
			set
			{
				if ((this._F_Layers != value))
				{
					this.F_LayersChanging(value);
					this.SendPropertyChanging();
					this._F_Layers = value;
					this.SendPropertyChanged("F_Layers");
					this.F_LayersChanged();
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
					this.F_SortCodeChanging(value);
					this.SendPropertyChanging();
					this._F_SortCode = value;
					this.SendPropertyChanged("F_SortCode");
					this.F_SortCodeChanged();
				}
			}
		}
		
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
					this.F_DeleteMarkChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteMark = value;
					this.SendPropertyChanged("F_DeleteMark");
					this.F_DeleteMarkChanged();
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
					this.F_EnabledMarkChanging(value);
					this.SendPropertyChanging();
					this._F_EnabledMark = value;
					this.SendPropertyChanged("F_EnabledMark");
					this.F_EnabledMarkChanged();
				}
			}
		}
		
		/// <summary>
		/// F_Description allows 500 characters against 50 for the other text columns; the setter
		/// does not check length, so an over-long value is rejected only by the database on submit.
		/// </summary>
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
					this.F_DescriptionChanging(value);
					this.SendPropertyChanging();
					this._F_Description = value;
					this.SendPropertyChanged("F_Description");
					this.F_DescriptionChanged();
				}
			}
		}
		
		/// <summary>
		/// For a nullable DateTime, != is true when exactly one side is null; otherwise it compares
		/// ticks and ignores Kind.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_F_CreatorTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> F_CreatorTime
		{
			get
			{
				return this._F_CreatorTime;
			}
			set
			{
				if ((this._F_CreatorTime != value))
				{
					this.F_CreatorTimeChanging(value);
					this.SendPropertyChanging();
					this._F_CreatorTime = value;
					this.SendPropertyChanged("F_CreatorTime");
					this.F_CreatorTimeChanged();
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
					this.F_CreatorUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_CreatorUserId = value;
					this.SendPropertyChanged("F_CreatorUserId");
					this.F_CreatorUserIdChanged();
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
					this.F_LastModifyTimeChanging(value);
					this.SendPropertyChanging();
					this._F_LastModifyTime = value;
					this.SendPropertyChanged("F_LastModifyTime");
					this.F_LastModifyTimeChanged();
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
					this.F_LastModifyUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_LastModifyUserId = value;
					this.SendPropertyChanged("F_LastModifyUserId");
					this.F_LastModifyUserIdChanged();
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
					this.F_DeleteTimeChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteTime = value;
					this.SendPropertyChanged("F_DeleteTime");
					this.F_DeleteTimeChanged();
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
					this.F_DeleteUserIdChanging(value);
					this.SendPropertyChanging();
					this._F_DeleteUserId = value;
					this.SendPropertyChanged("F_DeleteUserId");
					this.F_DeleteUserIdChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises with the shared empty-name args only when a handler is attached; virtual so a
		/// subclass can change how it is raised.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
            if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Allocates new args naming the property on each raise, unlike SendPropertyChanging, so
		/// listeners can tell which column changed.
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
