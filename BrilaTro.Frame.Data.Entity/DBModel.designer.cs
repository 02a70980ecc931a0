namespace BrilaTro.Frame.Data.Entity
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Linq.Expressions;
    using System.ComponentModel;


    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIAInventoryDetail")]
    public partial class LANTAVIAInventoryDetail : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        public LANTAVIAInventoryDetail()
        {
            OnCreated();
        }

        private string _ID;

        private string _INVCode;

        private string _WHCode;

        private string _LocationCode;

        private string _WorkPoint;

        private string _MUSER;

        private string _MUSERNAME;

        private System.Nullable<System.DateTime> _MTIME;

        private string _EATTRIBUTE1;

        private string _EATTRIBUTE2;

        private string _EATTRIBUTE3;

        private string _EATTRIBUTE4;

        private string _EATTRIBUTE5;

        private string _EATTRIBUTE6;

        private string _EATTRIBUTE7;

        private string _EATTRIBUTE8;

        private string _EATTRIBUTE9;

        private string _EATTRIBUTE10;

        partial void OnCreated();
        partial void OnIDChanging(string value);
        partial void OnIDChanged();
        partial void OnINVCodeChanging(string value);
        partial void OnINVCodeChanged();
        partial void OnWHCodeChanging(string value);
        partial void OnWHCodeChanged();
        partial void OnLocationCodeChanging(string value);
        partial void OnLocationCodeChanged();
        partial void OnWorkPointChanging(string value);
        partial void OnWorkPointChanged();
        partial void OnMUSERChanging(string value);
        partial void OnMUSERChanged();
        partial void OnMUSERNAMEChanging(string value);
        partial void OnMUSERNAMEChanged();
        partial void OnMTIMEChanging(System.Nullable<System.DateTime> value);
        partial void OnMTIMEChanged();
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
        partial void OnEATTRIBUTE6Changing(string value);
        partial void OnEATTRIBUTE6Changed();
        partial void OnEATTRIBUTE7Changing(string value);
        partial void OnEATTRIBUTE7Changed();
        partial void OnEATTRIBUTE8Changing(string value);
        partial void OnEATTRIBUTE8Changed();
        partial void OnEATTRIBUTE9Changing(string value);
        partial void OnEATTRIBUTE9Changed();
        partial void OnEATTRIBUTE10Changing(string value);
        partial void OnEATTRIBUTE10Changed();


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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_INVCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string INVCode
        {
            get
            {
                return this._INVCode;
            }
            set
            {
                if ((this._INVCode != value))
                {
                    this.OnINVCodeChanging(value);
                    this.SendPropertyChanging();
                    this._INVCode = value;
                    this.SendPropertyChanged("INVCode");
                    this.OnINVCodeChanged();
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
                    this.OnWHCodeChanging(value);
                    this.SendPropertyChanging();
                    this._WHCode = value;
                    this.SendPropertyChanged("WHCode");
                    this.OnWHCodeChanged();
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
                    this.OnLocationCodeChanging(value);
                    this.SendPropertyChanging();
                    this._LocationCode = value;
                    this.SendPropertyChanged("LocationCode");
                    this.OnLocationCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WorkPoint", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MTIME", DbType="DateTime")]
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
                    this.OnMTIMEChanging(value);
                    this.SendPropertyChanging();
                    this._MTIME = value;
                    this.SendPropertyChanged("MTIME");
                    this.OnMTIMEChanged();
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE2", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE3", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE4", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE5", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE6", DbType="NVarChar(50)")]
        public string EATTRIBUTE6
        {
            get
            {
                return this._EATTRIBUTE6;
            }
            set
            {
                if ((this._EATTRIBUTE6 != value))
                {
                    this.OnEATTRIBUTE6Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE6 = value;
                    this.SendPropertyChanged("EATTRIBUTE6");
                    this.OnEATTRIBUTE6Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE7", DbType="NVarChar(50)")]
        public string EATTRIBUTE7
        {
            get
            {
                return this._EATTRIBUTE7;
            }
            set
            {
                if ((this._EATTRIBUTE7 != value))
                {
                    this.OnEATTRIBUTE7Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE7 = value;
                    this.SendPropertyChanged("EATTRIBUTE7");
                    this.OnEATTRIBUTE7Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE8", DbType="NVarChar(50)")]
        public string EATTRIBUTE8
        {
            get
            {
                return this._EATTRIBUTE8;
            }
            set
            {
                if ((this._EATTRIBUTE8 != value))
                {
                    this.OnEATTRIBUTE8Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE8 = value;
                    this.SendPropertyChanged("EATTRIBUTE8");
                    this.OnEATTRIBUTE8Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE9", DbType="NVarChar(50)")]
        public string EATTRIBUTE9
        {
            get
            {
                return this._EATTRIBUTE9;
            }
            set
            {
                if ((this._EATTRIBUTE9 != value))
                {
                    this.OnEATTRIBUTE9Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE9 = value;
                    this.SendPropertyChanged("EATTRIBUTE9");
                    this.OnEATTRIBUTE9Changed();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE10", DbType="NVarChar(50)")]
        public string EATTRIBUTE10
        {
            get
            {
                return this._EATTRIBUTE10;
            }
            set
            {
                if ((this._EATTRIBUTE10 != value))
                {
                    this.OnEATTRIBUTE10Changing(value);
                    this.SendPropertyChanging();
                    this._EATTRIBUTE10 = value;
                    this.SendPropertyChanged("EATTRIBUTE10");
                    this.OnEATTRIBUTE10Changed();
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

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LANTAVIADeliveryNotice")]
    public partial class LANTAVIADeliveryNotice : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        private string _ID;
        private string _DNCode;
        private string _Sequence;
        private string _SAPSequence;
        private string _VenCode;
        private string _DepCode;
        private string _DNType;
        private string _InvCode;
        private decimal _Quantity;
        private System.Nullable<decimal> _Amount;
        private System.Nullable<decimal> _RCVQuantity;
        private System.Nullable<decimal> _UnitPrice;
        private string _Currency;
        private string _Status;
        private string _CreatePerson;
        private System.DateTime _CreateDateTime;
        private string _POID;
        private string _PODetailID;
        private string _DNID;
        private string _DNDetailID;
        private string _ExtensionID;
        private string _MUSER;
        private string _MUSERName;
        private System.DateTime _MTIME;
        private string _WorkPoint;
        private string _EATTRIBUTE1;
        private string _ASNCode;
        private string _WHCode;
        private string _InspectionType;
        private string _InvoDescribe;
        private string _StockIndicator;
        private string _DepositArea;
        private string _Unity;
        private string _ModificationDate;
        private string _TrackingNumber;
        private string _NonconformingForm;
        private string _EATTRIBUTE2;
        private string _EATTRIBUTE3;
        private string _EATTRIBUTE4;

        partial void OnCreated();
        partial void OnIDChanging(string value);
        partial void OnIDChanged();
        partial void OnDNCodeChanging(string value);
        partial void OnDNCodeChanged();
        partial void OnSequenceChanging(string value);
        partial void OnSequenceChanged();
        partial void OnSAPSequenceChanging(string value);
        partial void OnSAPSequenceChanged();
        partial void OnVenCodeChanging(string value);
        partial void OnVenCodeChanged();
        partial void OnDepCodeChanging(string value);
        partial void OnDepCodeChanged();
        partial void OnDNTypeChanging(string value);
        partial void OnDNTypeChanged();
        partial void OnInvCodeChanging(string value);
        partial void OnInvCodeChanged();
        partial void OnQuantityChanging(decimal value);
        partial void OnQuantityChanged();
        partial void OnAmountChanging(System.Nullable<decimal> value);
        partial void OnAmountChanged();
        partial void OnRCVQuantityChanging(System.Nullable<decimal> value);
        partial void OnRCVQuantityChanged();
        partial void OnUnitPriceChanging(System.Nullable<decimal> value);
        partial void OnUnitPriceChanged();
        partial void OnCurrencyChanging(string value);
        partial void OnCurrencyChanged();
        partial void OnStatusChanging(string value);
        partial void OnStatusChanged();
        partial void OnCreatePersonChanging(string value);
        partial void OnCreatePersonChanged();
        partial void OnCreateDateTimeChanging(System.DateTime value);
        partial void OnCreateDateTimeChanged();
        partial void OnPOIDChanging(string value);
        partial void OnPOIDChanged();
        partial void OnPODetailIDChanging(string value);
        partial void OnPODetailIDChanged();
        partial void OnDNIDChanging(string value);
        partial void OnDNIDChanged();
        partial void OnDNDetailIDChanging(string value);
        partial void OnDNDetailIDChanged();
        partial void OnExtensionIDChanging(string value);
        partial void OnExtensionIDChanged();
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
        partial void OnASNCodeChanging(string value);
        partial void OnASNCodeChanged();
        partial void OnWHCodeChanging(string value);
        partial void OnWHCodeChanged();
        partial void OnInspectionTypeChanging(string value);
        partial void OnInspectionTypeChanged();
        partial void OnInvoDescribeChanging(string value);
        partial void OnInvoDescribeChanged();
        partial void OnStockIndicatorChanging(string value);
        partial void OnStockIndicatorChanged();
        partial void OnDepositAreaChanging(string value);
        partial void OnDepositAreaChanged();
        partial void OnUnityChanging(string value);
        partial void OnUnityChanged();
        partial void OnModificationDateChanging(string value);
        partial void OnModificationDateChanged();
        partial void OnTrackingNumberChanging(string value);
        partial void OnTrackingNumberChanged();
        partial void OnNonconformingFormChanging(string value);
        partial void OnNonconformingFormChanged();
        partial void OnEATTRIBUTE2Changing(string value);
        partial void OnEATTRIBUTE2Changed();
        partial void OnEATTRIBUTE3Changing(string value);
        partial void OnEATTRIBUTE3Changed();
        partial void OnEATTRIBUTE4Changing(string value);
        partial void OnEATTRIBUTE4Changed();

        public LANTAVIADeliveryNotice()
        {
            OnCreated();
        }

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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DNCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string DNCode
        {
            get
            {
                return this._DNCode;
            }
            set
            {
                if ((this._DNCode != value))
                {
                    this.OnDNCodeChanging(value);
                    this.SendPropertyChanging();
                    this._DNCode = value;
                    this.SendPropertyChanged("DNCode");
                    this.OnDNCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sequence", DbType="NVarChar(50)")]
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
                    this.OnSequenceChanging(value);
                    this.SendPropertyChanging();
                    this._Sequence = value;
                    this.SendPropertyChanged("Sequence");
                    this.OnSequenceChanged();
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
                    this.OnSAPSequenceChanging(value);
                    this.SendPropertyChanging();
                    this._SAPSequence = value;
                    this.SendPropertyChanged("SAPSequence");
                    this.OnSAPSequenceChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VenCode", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string VenCode
        {
            get
            {
                return this._VenCode;
            }
            set
            {
                if ((this._VenCode != value))
                {
                    this.OnVenCodeChanging(value);
                    this.SendPropertyChanging();
                    this._VenCode = value;
                    this.SendPropertyChanged("VenCode");
                    this.OnVenCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DepCode", DbType="NVarChar(50)")]
        public string DepCode
        {
            get
            {
                return this._DepCode;
            }
            set
            {
                if ((this._DepCode != value))
                {
                    this.OnDepCodeChanging(value);
                    this.SendPropertyChanging();
                    this._DepCode = value;
                    this.SendPropertyChanged("DepCode");
                    this.OnDepCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DNType", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string DNType
        {
            get
            {
                return this._DNType;
            }
            set
            {
                if ((this._DNType != value))
                {
                    this.OnDNTypeChanging(value);
                    this.SendPropertyChanging();
                    this._DNType = value;
                    this.SendPropertyChanged("DNType");
                    this.OnDNTypeChanged();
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
                    this.OnInvCodeChanging(value);
                    this.SendPropertyChanging();
                    this._InvCode = value;
                    this.SendPropertyChanged("InvCode");
                    this.OnInvCodeChanged();
                }
            }
        }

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
                    this.OnQuantityChanging(value);
                    this.SendPropertyChanging();
                    this._Quantity = value;
                    this.SendPropertyChanged("Quantity");
                    this.OnQuantityChanged();
                }
            }
        }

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
                    this.OnAmountChanging(value);
                    this.SendPropertyChanging();
                    this._Amount = value;
                    this.SendPropertyChanged("Amount");
                    this.OnAmountChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RCVQuantity", DbType="Decimal(18,6)")]
        public System.Nullable<decimal> RCVQuantity
        {
            get
            {
                return this._RCVQuantity;
            }
            set
            {
                if ((this._RCVQuantity != value))
                {
                    this.OnRCVQuantityChanging(value);
                    this.SendPropertyChanging();
                    this._RCVQuantity = value;
                    this.SendPropertyChanged("RCVQuantity");
                    this.OnRCVQuantityChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UnitPrice", DbType="Decimal(18,6)")]
        public System.Nullable<decimal> UnitPrice
        {
            get
            {
                return this._UnitPrice;
            }
            set
            {
                if ((this._UnitPrice != value))
                {
                    this.OnUnitPriceChanging(value);
                    this.SendPropertyChanging();
                    this._UnitPrice = value;
                    this.SendPropertyChanged("UnitPrice");
                    this.OnUnitPriceChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Currency", DbType="NVarChar(50)")]
        public string Currency
        {
            get
            {
                return this._Currency;
            }
            set
            {
                if ((this._Currency != value))
                {
                    this.OnCurrencyChanging(value);
                    this.SendPropertyChanging();
                    this._Currency = value;
                    this.SendPropertyChanged("Currency");
                    this.OnCurrencyChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="NVarChar(50)")]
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
                    this.OnStatusChanging(value);
                    this.SendPropertyChanging();
                    this._Status = value;
                    this.SendPropertyChanged("Status");
                    this.OnStatusChanged();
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
                    this.OnCreatePersonChanging(value);
                    this.SendPropertyChanging();
                    this._CreatePerson = value;
                    this.SendPropertyChanged("CreatePerson");
                    this.OnCreatePersonChanged();
                }
            }
        }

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
                    this.OnCreateDateTimeChanging(value);
                    this.SendPropertyChanging();
                    this._CreateDateTime = value;
                    this.SendPropertyChanged("CreateDateTime");
                    this.OnCreateDateTimeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_POID", DbType="NVarChar(50)")]
        public string POID
        {
            get
            {
                return this._POID;
            }
            set
            {
                if ((this._POID != value))
                {
                    this.OnPOIDChanging(value);
                    this.SendPropertyChanging();
                    this._POID = value;
                    this.SendPropertyChanged("POID");
                    this.OnPOIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PODetailID", DbType="NVarChar(50)")]
        public string PODetailID
        {
            get
            {
                return this._PODetailID;
            }
            set
            {
                if ((this._PODetailID != value))
                {
                    this.OnPODetailIDChanging(value);
                    this.SendPropertyChanging();
                    this._PODetailID = value;
                    this.SendPropertyChanged("PODetailID");
                    this.OnPODetailIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DNID", DbType="NVarChar(50)")]
        public string DNID
        {
            get
            {
                return this._DNID;
            }
            set
            {
                if ((this._DNID != value))
                {
                    this.OnDNIDChanging(value);
                    this.SendPropertyChanging();
                    this._DNID = value;
                    this.SendPropertyChanged("DNID");
                    this.OnDNIDChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DNDetailID", DbType="NVarChar(50)")]
        public string DNDetailID
        {
            get
            {
                return this._DNDetailID;
            }
            set
            {
                if ((this._DNDetailID != value))
                {
                    this.OnDNDetailIDChanging(value);
                    this.SendPropertyChanging();
                    this._DNDetailID = value;
                    this.SendPropertyChanged("DNDetailID");
                    this.OnDNDetailIDChanged();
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
                    this.OnExtensionIDChanging(value);
                    this.SendPropertyChanging();
                    this._ExtensionID = value;
                    this.SendPropertyChanged("ExtensionID");
                    this.OnExtensionIDChanged();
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE1", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ASNCode", DbType="NVarChar(50)")]
        public string ASNCode
        {
            get
            {
                return this._ASNCode;
            }
            set
            {
                if ((this._ASNCode != value))
                {
                    this.OnASNCodeChanging(value);
                    this.SendPropertyChanging();
                    this._ASNCode = value;
                    this.SendPropertyChanged("ASNCode");
                    this.OnASNCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WHCode", DbType="VarChar(50)")]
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
                    this.OnWHCodeChanging(value);
                    this.SendPropertyChanging();
                    this._WHCode = value;
                    this.SendPropertyChanged("WHCode");
                    this.OnWHCodeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InspectionType", DbType="VarChar(50)")]
        public string InspectionType
        {
            get
            {
                return this._InspectionType;
            }
            set
            {
                if ((this._InspectionType != value))
                {
                    this.OnInspectionTypeChanging(value);
                    this.SendPropertyChanging();
                    this._InspectionType = value;
                    this.SendPropertyChanged("InspectionType");
                    this.OnInspectionTypeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InvoDescribe", DbType="VarChar(200)")]
        public string InvoDescribe
        {
            get
            {
                return this._InvoDescribe;
            }
            set
            {
                if ((this._InvoDescribe != value))
                {
                    this.OnInvoDescribeChanging(value);
                    this.SendPropertyChanging();
                    this._InvoDescribe = value;
                    this.SendPropertyChanged("InvoDescribe");
                    this.OnInvoDescribeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StockIndicator", DbType="VarChar(50)")]
        public string StockIndicator
        {
            get
            {
                return this._StockIndicator;
            }
            set
            {
                if ((this._StockIndicator != value))
                {
                    this.OnStockIndicatorChanging(value);
                    this.SendPropertyChanging();
                    this._StockIndicator = value;
                    this.SendPropertyChanged("StockIndicator");
                    this.OnStockIndicatorChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DepositArea", DbType="VarChar(50)")]
        public string DepositArea
        {
            get
            {
                return this._DepositArea;
            }
            set
            {
                if ((this._DepositArea != value))
                {
                    this.OnDepositAreaChanging(value);
                    this.SendPropertyChanging();
                    this._DepositArea = value;
                    this.SendPropertyChanged("DepositArea");
                    this.OnDepositAreaChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Unity", DbType="VarChar(50)")]
        public string Unity
        {
            get
            {
                return this._Unity;
            }
            set
            {
                if ((this._Unity != value))
                {
                    this.OnUnityChanging(value);
                    this.SendPropertyChanging();
                    this._Unity = value;
                    this.SendPropertyChanged("Unity");
                    this.OnUnityChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModificationDate", DbType="VarChar(50)")]
        public string ModificationDate
        {
            get
            {
                return this._ModificationDate;
            }
            set
            {
                if ((this._ModificationDate != value))
                {
                    this.OnModificationDateChanging(value);
                    this.SendPropertyChanging();
                    this._ModificationDate = value;
                    this.SendPropertyChanged("ModificationDate");
                    this.OnModificationDateChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TrackingNumber", DbType="VarChar(50)")]
        public string TrackingNumber
        {
            get
            {
                return this._TrackingNumber;
            }
            set
            {
                if ((this._TrackingNumber != value))
                {
                    this.OnTrackingNumberChanging(value);
                    this.SendPropertyChanging();
                    this._TrackingNumber = value;
                    this.SendPropertyChanged("TrackingNumber");
                    this.OnTrackingNumberChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NonconformingForm", DbType="VarChar(50)")]
        public string NonconformingForm
        {
            get
            {
                return this._NonconformingForm;
            }
            set
            {
                if ((this._NonconformingForm != value))
                {
                    this.OnNonconformingFormChanging(value);
                    this.SendPropertyChanging();
                    this._NonconformingForm = value;
                    this.SendPropertyChanged("NonconformingForm");
                    this.OnNonconformingFormChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE2", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE3", DbType="NVarChar(50)")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EATTRIBUTE4", DbType="NVarChar(50)")]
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

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
