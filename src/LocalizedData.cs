/*
 * Maps one row of the sf_Loc_Data table for the Nolics ORM: a string Value identified by
 * application, item id, culture id and key. Each column has a current field and an original
 * snapshot. Setters change the current field and raise PropertyChanged, a commit copies current to
 * original, and an undo copies original back. The first three key columns double as the link to a
 * parent LocalizedItem, so changing any of them drops the cached parent and updates the foreign
 * key. Load, create, join, commit and leave go through OdbClassHelper, which updates the state,
 * transaction, provider and cache fields passed to it by reference.
 */
using System;
using System.Configuration.Provider;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Nolics.ORMapper.Base;

namespace Telerik.Localization.Data
{
    /// <summary>
    /// A null Application, Guid.Empty ItemID and int.MinValue CultureID act as unset markers
    /// throughout. Any one of them turns the foreign key and the Parent link into their null forms,
    /// and so does a null Key for the primary key.
    /// </summary>
    [ NObject(TableName="sf_Loc_Data")]
    [ DataSource()]
    public class LocalizedData : ILocalizedData, IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// These four fields are written only through ref parameters of OdbClassHelper calls and
        /// read through the explicit interface properties below.
        /// </summary>
        OdbDataProvider nn_provider;
        ObDataCache nn_cache;
        Transaction nn_transaction;
        OdbObjectStates nn_state;


        /// <summary>
        /// Exposes the typed Parent through the interface, so interface callers get the same
        /// resolved LocalizedItem.
        /// </summary>
        ILocalizedItem ILocalizedData.Parent
        {
            get
            {
                return this.Parent;
            }
        }


        public LocalizedData()
        {
            OdbClassHelper.ContructClass(this);

        }


        OdbDataProvider IOdbView.Provider
        {
            get { return nn_provider ;}
        }


        ObDataCache IOdbView.Cache
        {
            get { return nn_cache ;}
        }


        OdbObjectStates IOdbClass.CurrentState
        {
            get {return nn_state ;}
        }    


        Transaction IOdbClass.CurrentTransaction
        {
            get {return nn_transaction;}
        }


        /// <summary>
        /// Each column keeps a _fld__ field as the value in use and an _org__ field as the value
        /// last loaded or committed; nn_undo and nn_committed copy between the two.
        /// </summary>
        string _fld__Application;
        string _org__Application;

        [ NControlProperty(NControlPropertyTypes.PrimaryKey), StringValueAttribute(Length=50)]
        public virtual string Application
        {
            get {return this._fld__Application;}
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
                _fld__Application = value;
                FirePropertyChanged("Application");                
                // Application is a link field, so the cached parent is dropped and the foreign key
                // recomputed; the Key setter skips this because Key is not part of the link.
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        Guid _fld__ItemID;
        Guid _org__ItemID;

        /// <summary>
        /// ItemID is the second key column; changing it invalidates the parent link just as
        /// Application does.
        /// </summary>
        [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=1), GuidValueAttribute()]
        public virtual Guid ItemID
        {
            get {return this._fld__ItemID;}
            set
            {
                OdbClassHelper.CheckCPAssign(this, "ItemID", _fld__ItemID, value);
                _fld__ItemID = value;
                FirePropertyChanged("ItemID");                
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        int _fld__CultureID;
        int _org__CultureID;

        /// <summary>
        /// CultureID is the third key column and the last link field; int.MinValue marks it as
        /// unset.
        /// </summary>
        [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=2), IntegerValue()]
        public virtual int CultureID
        {
            get {return this._fld__CultureID;}
            set
            {
                OdbClassHelper.CheckCPAssign(this, "CultureID", _fld__CultureID, value);
                _fld__CultureID = value;
                FirePropertyChanged("CultureID");                
                _fld__Parent.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
            }
        }

        string _fld__Key;
        string _org__Key;

        /// <summary>
        /// The property is named Key but its column is KeyValue, the name nn_LoadDSData and
        /// nn_SaveDSData use.
        /// </summary>
        [ NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal=3), StringValue(FieldName="KeyValue", Length=50)]
        public virtual string Key
        {
            get {return this._fld__Key;}
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Key", _fld__Key, value);
                _fld__Key = value;
                FirePropertyChanged("Key");                
            }
        }

        string _fld__Value;
        string _org__Value;

        [ StringValue()]
        public virtual string Value
        {
            get {return this._fld__Value;}
            set
            {
                // Value is the only non-key column: it goes through CheckAssign rather than the
                // CheckCPAssign used by the four key setters, and nn_verifyData does not check its
                // length.
                OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
                _fld__Value = value;
                FirePropertyChanged("Value");                
            }
        }

        /// <summary>
        /// Holds the parent LocalizedItem; Unresolve clears it whenever a link field changes or the
        /// data is reloaded or undone.
        /// </summary>
        LinkToValue<LocalizedItem> _fld__Parent ;

        [ LinkTo(LinkFields="Application,ItemID,CultureID", Indexed=true, NonLazy=true, Constraint=ConstraintModes.Class)]
        public virtual LocalizedItem Parent
        {
            // The parent is resolved on each read from the three link fields. If any of them holds
            // its unset marker, ResolveNull is used instead of a lookup by the parent's primary
            // key.
            get
            {
                if ((_fld__Application == null) || 
                    (_fld__ItemID == Guid.Empty) || 
                    (_fld__CultureID == int.MinValue))
                {
                    _fld__Parent.ResolveNull();
                }
                else
                {
                    _fld__Parent.Resolve( new LocalizedItem.PrimaryKey(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID), this );
                }
                return _fld__Parent.Value;
            }
            set
            {
                // Setting null writes the unset markers into the three link fields. Otherwise they
                // are copied from the parent's primary key in the order Application, ItemID,
                // CultureID; for example, a parent keyed ("App", g, 1033) sets exactly those three
                // values. Key is left unchanged either way, and each assignment goes through the
                // setters above.
                OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
                if( value == null)
                {
                    this.Application = null;
                    this.ItemID = Guid.Empty;
                    this.CultureID = int.MinValue;
                    return;
                }
                object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
                this.Application = (string)keys[0];
                this.ItemID = (Guid)keys[1];
                this.CultureID = (int)keys[2];
            }
        }


        PropertyChangedEventHandler _componentPropertyChanged;

        /// <summary>
        /// Add and remove are synchronized on the instance, so concurrent subscriptions do not
        /// overwrite each other's handler list.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _componentPropertyChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _componentPropertyChanged -= value; }
        }


        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(_componentPropertyChanged, this, propertyName);
        }
        

        /// <summary>
        /// Returns the DBNull form when any of the four key fields is unset, so a partly filled row
        /// never yields a real key; otherwise the key carries all four values in column order.
        /// </summary>
        ObKey IOdbClass.GetPrimaryKey()
        {
           if(((_fld__Application == null))|| 
               ((_fld__ItemID == Guid.Empty))|| 
               ((_fld__CultureID == int.MinValue))|| 
               ((_fld__Key == null)))
                return new PrimaryKey (nn_provider, System.DBNull.Value);
            return new PrimaryKey (nn_provider, _fld__Application, _fld__ItemID, _fld__CultureID, _fld__Key);
        }

        /// <summary>
        /// Loading is bracketed by BeginLoadClass and EndLoadClass, and callers receive whatever
        /// EndLoadClass returns.
        /// </summary>
        IOdbView IOdbView.LoadDSData( OdbSerializationLoad serInfo )
        {
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData( serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }

        protected virtual void nn_LoadDSData( OdbSerializationLoad serInfo )
        {
            // Each column is read twice: the false flag fills the current field and the true flag
            // fills the snapshot. Guid and int columns pass through their attribute converters.
            this._fld__Application = (string) serInfo.GetValue("Application", false);
            this._org__Application = (string) serInfo.GetValue("Application", true);
            this._fld__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", false));
            this._org__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", true));
            this._fld__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", false));
            this._org__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", true));
            this._fld__Key = (string) serInfo.GetValue("KeyValue", false);
            this._org__Key = (string) serInfo.GetValue("KeyValue", true);
            this._fld__Value = (string) serInfo.GetValue("Value", false);
            this._org__Value = (string) serInfo.GetValue("Value", true);
            // Reloaded link fields make any cached parent stale.
            this._fld__Parent.Unresolve();
        }

        void IOdbView.LoadedDSData(GroupLoader loader)
        {
            nn_LoadedDSData( loader);
        }
        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
            // When the loader reports a group load, reading Parent resolves the link at once and
            // PreloadLink receives the result.
            if (LinkToAttribute.LoadedInGroup( loader, null))
            {
                LinkToAttribute.PreloadLink( this.Parent);
            }
        }


        void IOdbView.SaveDSData( OdbSerializationSave serInfo )
        {
            OdbClassHelper.SaveClass(this, serInfo );
            nn_SaveDSData( serInfo );
        }

        protected virtual void nn_SaveDSData( OdbSerializationSave serInfo )
        {
            // Each column is written with both its current and original value, and these names
            // must match those read in nn_LoadDSData.
            serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof( string ));
            serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(this._fld__ItemID), GuidValueAttribute.ValueToDS(this._org__ItemID), typeof( Guid ));
            serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(this._fld__CultureID), IntegerValueAttribute.ValueToDS(this._org__CultureID), typeof( int ));
            serInfo.SetValue("KeyValue", this, this._fld__Key, this._org__Key, typeof( string ));
            serInfo.SetValue("Value", this, this._fld__Value, this._org__Value, typeof( string ));
        }
        

        /// <summary>
        /// Snapshotting first makes the original values equal the values set before creation, so an
        /// undo restores those rather than the defaults the snapshot fields start with.
        /// </summary>
        public virtual void Create( Transaction tran, OdbDataProvider provider, ObDataCache cache  )
        {
            nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache  );
        }
        
        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }

        void IOdbView.Attach( OdbDataProvider provider, ObDataCache cache )
        {
            OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache );
        }

        /// <summary>
        /// nn_DeleteObject is an empty hook that derived classes can override to run before
        /// OdbClassHelper.DeleteClass.
        /// </summary>
        public virtual void Delete()
        {
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

        protected virtual void nn_DeleteObject()
        {
        }

        void IOdbClass.BeginCommit()
        {
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }

        /// <summary>
        /// Runs at the start of a commit, after VerifyClass. An Application or Key longer than 50
        /// characters, for example a 51-character key, throws LengthException, which matches the
        /// Length=50 on their attributes; null values pass.
        /// </summary>
        protected virtual void nn_verifyData()
        {
            if( this.Application != null) if(this.Application.Length > 50) throw new LengthException("Application", 50);
            if( this.Key != null) if(this.Key.Length > 50) throw new LengthException("Key", 50);
        }


        void IOdbClass.Join( Transaction tran )
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state );
        }

        /// <summary>
        /// After OdbClassHelper has updated the transaction and state, an undo restores every
        /// column from its snapshot, and a commit makes the current values the new snapshot.
        /// </summary>
        void IOdbClass.Leave( Transaction tran, bool undo )
        {
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if( undo)
                nn_undo();
            else
                nn_committed();
        }

        protected virtual void nn_undo()
        {
            this._fld__Application = this._org__Application;
            this._fld__ItemID = this._org__ItemID;
            this._fld__CultureID = this._org__CultureID;
            this._fld__Key = this._org__Key;
            this._fld__Value = this._org__Value;
            // The restored link fields may differ from those the cached parent was resolved with,
            // so the cache is dropped.
            this._fld__Parent.Unresolve();
        }

        protected virtual void nn_committed()
        {
            this._org__Application = this._fld__Application;
            this._org__ItemID = this._fld__ItemID;
            this._org__CultureID = this._fld__CultureID;
            this._org__Key = this._fld__Key;
            this._org__Value = this._fld__Value;
        }
        
        ObKey IOdbClass.GetForeignKey( int index)
        {
            return this.nn_GetForeignKey(index);
        }
        

        ObKey IOdbClass.GetForeignKey( Type keyType)
        {
            return this.nn_GetForeignKey( keyType);
        }
        

        /// <summary>
        /// Only index 0, the parent link, exists, and other indexes return null; the DBNull form is
        /// returned when any link field is unset.
        /// </summary>
        protected virtual  ObKey nn_GetForeignKey( int index )
        {
            switch( index)
            {
                case 0:
                    if ((_fld__Application == null) || 
                        (_fld__ItemID == Guid.Empty) || 
                        (_fld__CultureID == int.MinValue))
                    {
                        return new FK__Parent (((IOdbView)this).Provider, System.DBNull.Value);
                    }
                    return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID);
            }
            return null;
        }

        /// <summary>
        /// Builds the same key as index 0, selected by type; any type other than FK__Parent returns
        /// null.
        /// </summary>
        protected virtual ObKey nn_GetForeignKey( Type keyType )
        {
            if ( keyType == typeof(FK__Parent))
            {
                if ((_fld__Application == null) || 
                    (_fld__ItemID == Guid.Empty) || 
                    (_fld__CultureID == int.MinValue))
                {
                    return new FK__Parent (((IOdbView)this).Provider, System.DBNull.Value);
                }
                return new FK__Parent(((IOdbView)this).Provider, _fld__Application, _fld__ItemID, _fld__CultureID);
            }
            return null;
        }

        /// <summary>
        /// Equality compares all four fields, and the hash folds their hash codes with AddHash.
        /// Keys returns the values in the order Application, ItemID, CultureID, Key, and the ObKey
        /// constructor relies on that order when copying another key. The DBNull constructor leaves
        /// all four fields at their defaults.
        /// </summary>
        public class PrimaryKey : ObKey
        {
            private string f__Application;
            private Guid f__ItemID;
            private int f__CultureID;
            private string f__Key;

            public PrimaryKey(OdbDataProvider _provider, string p__Application, Guid p__ItemID, int p__CultureID, 
                string p__Key) : 
                base(_provider)
            {
                this.f__Application = p__Application;
                this.f__ItemID = p__ItemID;
                this.f__CultureID = p__CultureID;
                this.f__Key = p__Key;
            }
            public PrimaryKey(ObKey key) : base(key)
            {
                object[] fields = key.Keys();
                this.f__Application = (string) fields[0];
                this.f__ItemID = (Guid) fields[1];
                this.f__CultureID = (int) fields[2];
                this.f__Key = (string) fields[3];
            }
            public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
            {
            }
            protected override bool KeysEqual(ObKey key)
            {
                return this.f__Application == ((PrimaryKey)key).f__Application &&
                    this.f__ItemID == ((PrimaryKey)key).f__ItemID &&
                    this.f__CultureID == ((PrimaryKey)key).f__CultureID &&
                    this.f__Key == ((PrimaryKey)key).f__Key;
            }
            protected override int KeysHash()
            {
                return AddHash(AddHash(AddHash(this.f__Application.GetHashCode(), this.f__ItemID.GetHashCode()), 
                    this.f__CultureID.GetHashCode()), 
                    this.f__Key.GetHashCode());
            }
            public override object[] Keys()
            {
                object[] retVal = new object[4];
                retVal[0] = this.f__Application;
                retVal[1] = this.f__ItemID;
                retVal[2] = this.f__CultureID;
                retVal[3] = this.f__Key;
                return retVal;
            }
        }
        /// <summary>
        /// Follows the same pattern as PrimaryKey over the three parent link columns, with Keys in
        /// the order Application, ItemID, CultureID.
        /// </summary>
        public class FK__Parent  : ObKey
        {
            private string f__Application;
            private Guid f__ItemID;
            private int f__CultureID;

            public FK__Parent(OdbDataProvider _provider, string p__Application, Guid p__ItemID, int p__CultureID) : 
                base(_provider)
            {
                this.f__Application = p__Application;
                this.f__ItemID = p__ItemID;
                this.f__CultureID = p__CultureID;
            }
            public FK__Parent(ObKey key) : base(key)
            {
                object[] fields = key.Keys();
                this.f__Application = (string) fields[0];
                this.f__ItemID = (Guid) fields[1];
                this.f__CultureID = (int) fields[2];
            }
            public FK__Parent(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
            {
            }
            protected override bool KeysEqual(ObKey key)
            {
                return this.f__Application == ((FK__Parent)key).f__Application &&
                    this.f__ItemID == ((FK__Parent)key).f__ItemID &&
                    this.f__CultureID == ((FK__Parent)key).f__CultureID;
            }
            protected override int KeysHash()
            {
                return AddHash(AddHash(this.f__Application.GetHashCode(), this.f__ItemID.GetHashCode()), 
                    this.f__CultureID.GetHashCode());
            }
            public override object[] Keys()
            {
                object[] retVal = new object[3];
                retVal[0] = this.f__Application;
                retVal[1] = this.f__ItemID;
                retVal[2] = this.f__CultureID;
                return retVal;
            }
        }

    }
}
