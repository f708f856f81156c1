/*
 * Maps one row of the sf_Loc_Item table, keyed by application, item Guid and culture, to an object
 * that owns a relation of LocalizedData children holding key/value strings. Callers read and write
 * strings by key through GetValue and SetValue, which walk the child relation and enlist new or
 * changed children in a Transaction. The persistence layer drives the object through the IOdbView
 * and IOdbClass members: it loads fields and then child rows, saves current and original values,
 * verifies and commits or undoes. Each key property keeps a current and an original copy, so undo
 * and commit just copy one set over the other.
 */
namespace Telerik.Localization.Data
{
	using System.Linq;
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Data.SqlTypes;
	using Nolics.ORMapper.Base;
	
	[NObject(TableName="sf_Loc_Item")]
	[DataSource]
	public class LocalizedItem : ILocalizedItem, IOdbEventDelete, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Provider, cache, transaction and state are set only by OdbClassHelper calls that take
		/// them by ref, such as loading, creating, attaching and joining.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;

        /// <summary>
        /// Maps the culture to CultureID by LCID, for example en-US stores 1033; setting null
        /// stores 0, which GetPrimaryKey treats as an incomplete key.
        /// </summary>
        public System.Globalization.CultureInfo Culture { get { return System.Globalization.CultureInfo.GetCultureInfo(this.CultureID); } set { this.CultureID = value == null ? 0 : value.LCID; } }
		System.Collections.IList ILocalizedItem.Data { get { return Data; } }
		
		/// <summary>
		/// Linear search over the children by exact key match; returns null when no child has the
		/// key.
		/// </summary>
		public string GetValue(string key)
		{
			// Data refreshes the relation from the primary key on each access, while Data_static
			// reads the already loaded list without a refresh.
			for (int i = 0; i < Data.Count; i++)			
				if (Data_static[i].Key == key)
					return Data_static[i].Value;
			return null;
		}
		public void SetValue(string key, string value)
		{
			LocalizedData localizedData = null;
			// Reuses the transaction the item already belongs to; otherwise a new one is started
			// and the item joins it.
			Transaction tr = ((IOdbClass)this).CurrentTransaction;
			if (tr == null)
			{
				tr = new Transaction();
				tr.Join(this);
			}
			for (int i = 0; i < Data.Count; i++)			
				if (Data_static[i].Key == key)
				{
					localizedData = Data_static[i];
					break;
				}
			// A missing key creates a new child linked to this item through Parent and created
			// with this item's provider; an existing child only joins the transaction before its
			// value changes.
			if (localizedData == null)
            {
                localizedData = new LocalizedData();
                localizedData.Parent = this;
                localizedData.Key = key;
                tr.Create(localizedData, ((IOdbView)this).Provider);
            }
			else
			{
				tr.Join(localizedData);
			}
            localizedData.Value = value;
		}
		
        /// <summary>
        /// Deletes every child row through the item's current transaction, leaving the item row
        /// itself alone.
        /// </summary>
        public void DeleteObject()
        {
            Transaction tr = ((IOdbClass)this).CurrentTransaction;
            if (Data.Count > 0)
			{
				// The loop walks a snapshot copy, so deletions made through the transaction do not
				// run against the live relation list.
				System.Collections.Generic.List<LocalizedData> children = new System.Collections.Generic.List<LocalizedData>(Data_static);
				foreach (LocalizedData child in children)
					tr.Delete(child);
			}
        }
		
		
		public LocalizedItem()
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
		/// Each key property has a current field and an original field; the original holds the last
		/// loaded or committed value and is restored on undo.
		/// </summary>
		private string _fld__Application;
		private string _org__Application;
		
		[NControlProperty(NControlPropertyTypes.Key)]
		[StringValue(Length=50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set
			{
				// The old and new values go to OdbClassHelper.CheckCPAssign before the field
				// changes, then PropertyChanged is raised.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value;
				FirePropertyChanged("Application");
			}
		}
		
		private System.Guid _fld__ItemID;
		private System.Guid _org__ItemID;
		
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=1)]
		[GuidValue]
		public virtual System.Guid ItemID
		{
			get { return _fld__ItemID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ItemID", _fld__ItemID, value);
				_fld__ItemID = value;
				FirePropertyChanged("ItemID");
			}
		}
		
		private int _fld__CultureID;
		private int _org__CultureID;
		
		[NControlProperty(NControlPropertyTypes.Key, Ordinal=2)]
		[IntegerValue]
		public virtual int CultureID
		{
			get { return _fld__CultureID; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "CultureID", _fld__CultureID, value);
				_fld__CultureID = value;
				FirePropertyChanged("CultureID");
			}
		}
		#endregion

		
		#region Relations
		private Relation__Data _fld__Data;
		
		/// <summary>
		/// Children link back to this item through their Parent property.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Parent")]
		public virtual Relation__Data Data
		{
			// Created lazily, then refreshed on every access using the foreign key built from this
			// item's primary key.
			get 
			{ 
				if (_fld__Data == null)
					_fld__Data = new Relation__Data(this,"Parent",false);
				_fld__Data.DoAutoRefresh(new LocalizedData.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Data; 
			}
		}
		
		/// <summary>
		/// Returns the same relation object as Data but skips the refresh, so it reflects whatever
		/// was last loaded.
		/// </summary>
		public virtual Relation__Data Data_static
		{
            get
            {
				if (_fld__Data == null)
					_fld__Data = new Relation__Data(this, "Parent", false);
                return _fld__Data; 
            }
		}
		#endregion
		
		
		#region Property Changed
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
			// Add and remove are synchronized so concurrent subscribers do not lose each other's
			// delegates in the Combine and Remove swap.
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
        /// <summary>
        /// If any part of the key is missing (null application, empty Guid or culture 0), an empty
        /// key with no provider is returned instead of a partial one.
        /// </summary>
        ObKey IOdbClass.GetPrimaryKey() {
            if (_fld__Application == null || _fld__ItemID == default(System.Guid) || _fld__CultureID == 0)
                return new PrimaryKey(null, DBNull.Value);
		    return new PrimaryKey(nn_provider,_fld__Application, _fld__ItemID, _fld__CultureID);
		}
        #endregion
        #region IOdbView Members
        /// <summary>
        /// Loading runs in three steps: begin, copy the columns into the fields, then let
        /// EndLoadClass set state, transaction, provider and cache and return the resulting view.
        /// </summary>
        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
        }
        #endregion
        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // The boolean argument selects the current value (false) or the original value (true),
            // filling the matching field pair.
            _fld__Application = (string) serInfo.GetValue("Application", false);
            _org__Application = (string) serInfo.GetValue("Application", true);
            _fld__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", false));
            _org__ItemID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ItemID", true));
            _fld__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", false));
            _org__CultureID = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("CultureID", true));
            // Replaces the child relation with a new unloaded one; the children are filled later
            // in nn_LoadedDSData.
            _fld__Data = new Relation__Data(this, "Parent", false);
        }

		#region IOdbView Members
        void IOdbView.LoadedDSData(GroupLoader loader) { nn_LoadedDSData(loader); }
        #endregion
        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
            // Runs after the row's fields are loaded, so the primary key used for the child
            // foreign key is complete.
            Data_static.LoadRelation2(loader, new LocalizedData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
        }
        
		#region IOdbView Members
        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            OdbClassHelper.SaveClass(this, serInfo);
            nn_SaveDSData(serInfo);
        }
        #endregion
        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            // Both the current and the original value are passed for each column, together with
            // its type.
            serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
            serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(_fld__ItemID), GuidValueAttribute.ValueToDS(_org__ItemID), typeof(System.Guid));
            serInfo.SetValue("CultureID", this, IntegerValueAttribute.ValueToDS(_fld__CultureID), IntegerValueAttribute.ValueToDS(_org__CultureID), typeof(int));
        }
		#endregion
		
		#region IOdbClass Members
        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            // Copies the current values into the originals before creation, so an undo after
            // creation keeps the values the item was created with.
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
            // Checks the child relation against the Parent link before the item's state is set to
            // deleted.
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref nn_state);
        }

        protected virtual void nn_DeleteObject()
        {
            Data.CheckDelete(new LocalizedData.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
        }
        #endregion

        #region IOdbClass Members
        void IOdbClass.BeginCommit()
        {
            // Runs before commit; the class-level check runs first, then the length rule for
            // Application.
            OdbClassHelper.VerifyClass(this);
            nn_verifyData();
        }

        protected virtual void nn_verifyData()
        {
            // Matches the 50-character column length declared on Application; a null value passes.
            if (Application != null && Application.Length > 50) throw new LengthException("Application", 50);
        }
		#endregion

        #region IOdbClass Members
        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
        }

        /// <summary>
        /// After leaving the transaction, an undo restores the original key values and a commit
        /// makes the current values the new originals.
        /// </summary>
        void IOdbClass.Leave(Transaction tran, bool undo)
        {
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
            _fld__Application = _org__Application;
            _fld__ItemID = _org__ItemID;
            _fld__CultureID = _org__CultureID;
        }

        protected virtual void nn_committed()
        {
            _org__Application = _fld__Application;
            _org__ItemID = _fld__ItemID;
            _org__CultureID = _fld__CultureID;
        }
        #endregion

		#region IOdbClass Members
        ObKey IOdbClass.GetForeignKey(int index)
        {
            return nn_GetForeignKey(index);
        }

        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return nn_GetForeignKey(keyType);
        }


        /// <summary>
        /// This class defines no foreign keys of its own, so both overloads return null.
        /// </summary>
        protected virtual ObKey nn_GetForeignKey(int index)
        {
            return null;
        }

        protected virtual ObKey nn_GetForeignKey(Type keyType)
        {
            return null;
        }
        #endregion
		
		#region PrimaryKey
		/// <summary>
		/// Three-part key whose equality and hash cover Application, ItemID and CultureID together.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private System.Guid f__ItemID;
			private int f__CultureID;
			
			public PrimaryKey(OdbDataProvider _provider, 
				string p__Application, 
				System.Guid p__ItemID, 
				int p__CultureID):base(_provider) 
			{
				f__Application = p__Application;
				f__ItemID = p__ItemID;
				f__CultureID = p__CultureID;
			}
			
			/// <summary>
			/// Reads the values by position, so it relies on the order Application, ItemID,
			/// CultureID that Keys() produces.
			/// </summary>
			public PrimaryKey(ObKey key) : base(key)
			{
				Object[] keysValues = key.Keys();
				f__Application=(string)keysValues[0];
				f__ItemID=(System.Guid)keysValues[1];
				f__CultureID=(int)keysValues[2];
			}
			
			/// <summary>
			/// Builds the empty key used when a LocalizedItem's key fields are incomplete.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) { }
			
			protected override bool KeysEqual(ObKey key)
			{
				// The incoming key is cast to PrimaryKey, so it must be of this type.
				return ((f__Application == ((PrimaryKey)key).f__Application
					&& f__ItemID == ((PrimaryKey)key).f__ItemID)
					&& f__CultureID == ((PrimaryKey)key).f__CultureID);
			}
			
			protected override int KeysHash()
			{
				return AddHash(AddHash(f__Application.GetHashCode(), f__ItemID.GetHashCode()), f__CultureID.GetHashCode());
			}
			
            public override Object[] Keys()
            {
				Object[] retval = new Object[3];
				retval[0] = f__Application;
				retval[1] = f__ItemID;
				retval[2] = f__CultureID;
				return retval;
            }
		}
		#endregion
		
		#region Relation classes
		/// <summary>
		/// Typed relation holding the LocalizedData children of one item.
		/// </summary>
		public class Relation__Data : Nolics.ORMapper.Base.Relation<LocalizedData>
        {
            public Relation__Data(IOdbClass parent, string linkProperty, bool fLoaded) : base(parent, linkProperty, fLoaded) { }
        }
		#endregion
	}
}
