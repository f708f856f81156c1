// Stand-in for the Nolics ORMapper's unit of work: the transaction that writes its objects in one
// database transaction, and the helper that generated classes call for their state changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public class Transaction
    {
        internal readonly List<IOdbClass> Objects = new List<IOdbClass>();

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            obj.Create(this, provider, ObDataCache.Current);
        }

        public void Join(IOdbClass obj)
        {
            obj.Join(this);
        }

        public void Delete(IOdbClass obj)
        {
            obj.Join(this);
            IOdbEventDelete handler = obj as IOdbEventDelete;
            if (handler != null)
            {
                handler.DeleteObject();
            }
            obj.Delete();
        }

        /// <summary>
        /// Writes every object in one database transaction per provider; on any failure nothing
        /// is written and every object gets its original values back.
        /// </summary>
        public void Commit()
        {
            List<IOdbClass> objects = new List<IOdbClass>(this.Objects);
            Dictionary<OdbDataProvider, DbTransaction> open = new Dictionary<OdbDataProvider, DbTransaction>();
            List<DbConnection> connections = new List<DbConnection>();
            try
            {
                foreach (IOdbClass obj in objects)
                {
                    obj.BeginCommit();
                }
                foreach (IOdbClass obj in objects)
                {
                    OdbSerializationSave serInfo = new OdbSerializationSave();
                    obj.SaveDSData(serInfo);
                    if (serInfo.State == OdbObjectStates.None)
                    {
                        continue;
                    }
                    DbTransaction transaction;
                    if (!open.TryGetValue(obj.Provider, out transaction))
                    {
                        DbConnection connection = obj.Provider.Open();
                        connections.Add(connection);
                        open[obj.Provider] = transaction = connection.BeginTransaction();
                    }
                    serInfo.Run(transaction);
                }
                foreach (DbTransaction transaction in open.Values)
                {
                    transaction.Commit();
                }
            }
            catch
            {
                foreach (DbTransaction transaction in open.Values)
                {
                    transaction.Rollback();
                }
                foreach (IOdbClass obj in objects)
                {
                    if (obj.CurrentState == OdbObjectStates.Deleted)
                    {
                        obj.Undelete();
                    }
                    obj.Leave(this, true);
                }
                throw;
            }
            finally
            {
                connections.ForEach(c => c.Dispose());
            }
            foreach (IOdbClass obj in objects)
            {
                obj.Leave(this, false);
            }
        }
    }

    public static class OdbClassHelper
    {
        /// <summary>
        /// Creates the object's link holders.
        /// </summary>
        public static void ContructClass(object obj)
        {
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(LinkToValue<>))
                {
                    field.SetValue(obj, Activator.CreateInstance(field.FieldType));
                }
            }
        }

        /// <summary>
        /// A stored object changes only inside a transaction, and not once deleted.
        /// </summary>
        public static void CheckAssign(object obj, string name, object oldValue, object newValue)
        {
            IOdbClass o = (IOdbClass)obj;
            if (o.CurrentState == OdbObjectStates.Deleted || (o.CurrentState != OdbObjectStates.None && o.CurrentTransaction == null))
            {
                throw new InvalidOperationException(String.Format(
                    "'{0}' of a stored {1} can change only inside a transaction and before it is deleted.", name, obj.GetType().Name));
            }
        }

        public static void CheckCPAssign(object obj, string name, object oldValue, object newValue)
        {
            CheckAssign(obj, name, oldValue, newValue);
        }

        public static void CheckLinkAssign(object obj, string name, object oldValue, object newValue)
        {
            CheckAssign(obj, name, oldValue, newValue);
        }

        /// <summary>
        /// Nothing to keep: relations find their children by key.
        /// </summary>
        public static void UpdateFK(object obj, Type fkType)
        {
        }

        public static void PropertyChanged(PropertyChangedEventHandler handler, object obj, string name)
        {
            if (handler != null)
            {
                handler(obj, new PropertyChangedEventArgs(name));
            }
        }

        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
            serInfo.Loader.Objects.Add(obj);
        }

        /// <summary>
        /// Marks obj loaded; the instance already in the identity map wins over it.
        /// </summary>
        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
            ref Transaction tran, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            object cached;
            state = OdbObjectStates.Loaded;
            tran = null;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            Dictionary<ObKey, object> map = cache.Of(provider);
            ObKey key = ((IOdbClass)obj).GetPrimaryKey();
            if (map.TryGetValue(key, out cached))
            {
                return (IOdbView)cached;
            }
            map[key] = obj;
            return obj;
        }

        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
            serInfo.Meta = OdbMeta.Of(obj.GetType());
            serInfo.State = ((IOdbClass)obj).CurrentState;
        }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            state = OdbObjectStates.New;
            objProvider = provider;
            objCache = cache;
            obj.Join(tran);
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction objTran, ref OdbObjectStates state)
        {
            if (objTran == tran)
            {
                return;
            }
            if (objTran != null)
            {
                objTran.Objects.Remove(obj);
            }
            objTran = tran;
            tran.Objects.Add(obj);
        }

        /// <summary>
        /// A committed create enters the identity map and a committed delete leaves it; an undone
        /// create was never stored.
        /// </summary>
        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction objTran, ref OdbObjectStates state)
        {
            objTran = null;
            tran.Objects.Remove(obj);
            if (state == OdbObjectStates.New)
            {
                state = undo ? OdbObjectStates.None : OdbObjectStates.Loaded;
                if (!undo)
                {
                    obj.Cache.Of(obj.Provider)[obj.GetPrimaryKey()] = obj;
                }
            }
            else if (state == OdbObjectStates.Deleted && !undo)
            {
                state = OdbObjectStates.None;
                obj.Cache.Of(obj.Provider).Remove(obj.GetPrimaryKey());
            }
        }

        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Loaded)
            {
                state = OdbObjectStates.Deleted;
            }
            else if (state == OdbObjectStates.New)
            {
                state = OdbObjectStates.None;
            }
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
            {
                state = OdbObjectStates.Loaded;
            }
        }

        public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            objProvider = provider;
            objCache = cache;
            if (state == OdbObjectStates.None)
            {
                state = OdbObjectStates.Loaded;
            }
        }

        /// <summary>
        /// Refuses an object whose key is incomplete.
        /// </summary>
        public static void VerifyClass(IOdbClass obj)
        {
            if (obj.GetPrimaryKey().IsNull)
            {
                throw new InvalidOperationException(String.Format("A {0} without a complete key cannot be stored.", obj.GetType().Name));
            }
        }
    }
}
