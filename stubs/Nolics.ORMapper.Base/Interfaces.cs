// Stand-in for the Nolics ORMapper's object contract: the interfaces that persistent classes
// implement, their states, and the key base class.
using System;

namespace Nolics.ORMapper.Base
{
    public enum OdbObjectStates
    {
        None,
        New,
        Loaded,
        Deleted
    }

    public interface IOdbView
    {
        OdbDataProvider Provider { get; }

        ObDataCache Cache { get; }

        IOdbView LoadDSData(OdbSerializationLoad serInfo);

        void LoadedDSData(GroupLoader loader);

        void SaveDSData(OdbSerializationSave serInfo);

        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }

        Transaction CurrentTransaction { get; }

        ObKey GetPrimaryKey();

        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);

        void Delete();

        void Undelete();

        void BeginCommit();

        void Join(Transaction tran);

        void Leave(Transaction tran, bool undo);

        ObKey GetForeignKey(int index);

        ObKey GetForeignKey(Type keyType);
    }

    public interface IOdbEventDelete
    {
        void DeleteObject();
    }

    /// <summary>
    /// A primary or foreign key. Keys of one type are equal when their values are; a null key
    /// equals no key.
    /// </summary>
    public abstract class ObKey
    {
        internal readonly OdbDataProvider Provider;
        internal readonly bool IsNull;

        protected ObKey(OdbDataProvider provider)
        {
            this.Provider = provider;
        }

        protected ObKey(ObKey key)
        {
            this.Provider = key.Provider;
            this.IsNull = key.IsNull;
        }

        protected ObKey(OdbDataProvider provider, DBNull value)
        {
            this.Provider = provider;
            this.IsNull = true;
        }

        protected abstract bool KeysEqual(ObKey key);

        protected abstract int KeysHash();

        public abstract object[] Keys();

        protected static int AddHash(int hash, int next)
        {
            return unchecked(hash * 31 + next);
        }

        public override bool Equals(object obj)
        {
            ObKey key = obj as ObKey;
            return key != null && !this.IsNull && !key.IsNull && key.GetType() == this.GetType() && this.KeysEqual(key);
        }

        public override int GetHashCode()
        {
            return this.IsNull ? 0 : this.KeysHash();
        }
    }
}
