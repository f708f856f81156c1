/*
 * Each column of the row is held twice: in a current field, which the setters change, and in an
 * original field. Loading fills both sets, and saving hands both to the serializer. Leaving a
 * transaction either copies the originals back (undo) or makes the current values the new
 * originals (commit), and Create takes the same snapshot first. BeginCommit rejects either key
 * part when it is longer than 50 characters.
 */
namespace Telerik.Localization.Data
{
	using System;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;
	
	/// <summary>
	/// One named setting per application; application and name form the primary key. Global
	/// settings are stored under the application "_".
	/// </summary>
	[NObject(TableName="sf_Loc_Variable")]
	[DataSource]
	public class Variable : IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// These four are assigned only through ref arguments to OdbClassHelper calls; the class
		/// itself only reads them, through the interfaces.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
		
		public Variable()
		{
			OdbClassHelper.ContructClass(this);
		}
		
		#region IOdbView Members
        OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
        ObDataCache IOdbView.Cache { get { return nn_cache; } }
		#endregion

		#region IOdbClass Members
        OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
        Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }
		#endregion

        #region Control properties
		/// <summary>
		/// Each column keeps a _fld__ current value and an _org__ original. The originals are what
		/// nn_undo restores and what nn_SaveDSData passes alongside the current values.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		
		/// <summary>
		/// Application has no Ordinal and Name has Ordinal=1, which matches the
		/// Application-then-Name order that PrimaryKey and its Keys() use.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.Key)]
		[StringValue(Length=50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
			}
		}
		
		private string _fld__Name;
		private string _org__Name;
		
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=1)]
		[StringValue(Length=50)]
		public virtual string Name
		{
			get { return _fld__Name; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
				_fld__Name = value;
				FirePropertyChanged("Name");
			}
		}
		#endregion

		#region Properties
		private string _fld__Value;
		private string _org__Value;
		
		/// <summary>
		/// No Length is given here, so nn_verifyData puts no limit on Value.
		/// </summary>
		[StringValue]
		public virtual string Value
		{
			get { return _fld__Value; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				_fld__Value = value;
				FirePropertyChanged("Value");
			}
		}
		#endregion
		
		#region Property Changed
		/// <summary>
		/// The Synchronized add and remove lock on the instance, so two concurrent subscriptions
		/// cannot overwrite each other's Combine or Remove.
		/// </summary>
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				this.propertyChangedHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(this.propertyChangedHandler, value)));
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				this.propertyChangedHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(this.propertyChangedHandler, value)));
			}
		}
		
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(this.propertyChangedHandler, this, propertyName);
		}
		#endregion

		#region Serialization
		#region IOdbClass Members
        ObKey IOdbClass.GetPrimaryKey() {
            // If either part is null, the DBNull form of the key is built with no provider. The
            // value constructor therefore gets only non-null parts from here, which KeysHash needs
            // because it calls GetHashCode on both.
            if (_fld__Application == null || _fld__Name == null)
                return new PrimaryKey(null, DBNull.Value);
		    return new PrimaryKey(nn_provider, _fld__Application, _fld__Name);
		}
        #endregion
        #region IOdbView Members
        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            // The fields are filled between BeginLoadClass and EndLoadClass, and the caller
            // receives whatever EndLoadClass returns, which need not be this instance.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }
        #endregion
        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // Each column is read twice, once as its current value and once as its original. The
            // string casts accept null and throw InvalidCastException for any other type.
            _fld__Application = (string) serInfo.GetValue("Application", false);
            _org__Application = (string) serInfo.GetValue("Application", true);
            _fld__Name = (string) serInfo.GetValue("Name", false);
            _org__Name = (string) serInfo.GetValue("Name", true);
            _fld__Value = (string) serInfo.GetValue("Value", false);
            _org__Value = (string) serInfo.GetValue("Value", true);
        }

		#region IOdbView Members
        /// <summary>
        /// Variable has no links or relations, so nothing is left to do once a group load ends.
        /// </summary>
        void IOdbView.LoadedDSData(GroupLoader loader) { }
        
        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            OdbClassHelper.SaveClass(this, serInfo);
            nn_SaveDSData(serInfo);
        }
        #endregion
        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
            serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
            serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string));
        }
		#endregion
		
		#region IOdbClass Members
        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            // The current values become the originals before creation, so a later undo restores
            // what was set at creation. For example, set Value to "x", call Create, change it to
            // "y", then Leave(tran, true) gives back "x".
            nn_committed();
            OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }

        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref nn_state);
        }
        #endregion

        #region IOdbView Members
        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
        {
            OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
        }
        #endregion

        #region IOdbClass Members
        public virtual void Delete()
        {
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

        void IOdbClass.BeginCommit()
        {
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }

        protected virtual void nn_verifyData()
        {
            // The limits match the StringValue lengths of the two key columns. Null passes, a
            // 51-character Name throws LengthException("Name", 50), and Value is never checked
            // here.
            if (Application != null && Application.Length > 50) throw new LengthException("Application", 50);
            if (Name != null && Name.Length > 50) throw new LengthException("Name", 50);
        }

        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
        }

        void IOdbClass.Leave(Transaction tran, bool undo)
        {
            // The helper updates the state and transaction first; only then are the fields rolled
            // back or accepted, depending on undo.
            OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
            if (undo)
            {
                nn_undo();
            }
            else
            {
                nn_committed();
            }
        }

        protected virtual void nn_undo()
        {
            // The key columns are restored too, so after an undo GetPrimaryKey again returns the
            // key that was last loaded or committed.
            _fld__Application = _org__Application;
            _fld__Name = _org__Name;
            _fld__Value = _org__Value;
        }

        protected virtual void nn_committed()
        {
            _org__Application = _fld__Application;
            _org__Name = _fld__Name;
            _org__Value = _fld__Value;
        }

        ObKey IOdbClass.GetForeignKey(int index)
        {
            return null;
        }

        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return null;
        }
        #endregion
		
		#region PrimaryKey
		/// <summary>
		/// This is a value key over Application and Name. Two keys are equal when both strings are
		/// equal by ordinal comparison, so "App" and "app" differ.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private string f__Name;
			
			public PrimaryKey(OdbDataProvider _provider, string p__Application, string p__Name) : base(_provider) 
			{
				f__Application = p__Application;
				f__Name = p__Name;
			}
			
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) { }
			
			protected override bool KeysEqual(ObKey key)
			{
				// The cast is unchecked, so this relies on the caller passing a PrimaryKey; any
				// other ObKey type throws InvalidCastException.
				return f__Application == ((PrimaryKey)key).f__Application
					&& f__Name == ((PrimaryKey)key).f__Name;
			}
			
			protected override int KeysHash()
			{
				return AddHash(f__Application.GetHashCode(), f__Name.GetHashCode());
			}
			
            public override Object[] Keys()
            {
				Object[] retval = new Object[2];
				retval[0] = f__Application;
				retval[1] = f__Name;
				return retval;
            }
		}
		#endregion
	}
}
