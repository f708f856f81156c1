// Stand-in for the Nolics ORMapper's links between classes: a child's link to its parent and a
// parent's list of children, both found by key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public class LinkToValue<T> where T : class
    {
        private bool resolved;
        private ObKey key;
        private T value;

        public T Value
        {
            get { return this.value; }
        }

        public void Unresolve()
        {
            this.resolved = false;
            this.value = null;
        }

        public void ResolveNull()
        {
            this.Unresolve();
            this.key = null;
        }

        /// <summary>
        /// Loads the linked object with that key, unless it is already resolved to it.
        /// </summary>
        public void Resolve(ObKey key, object owner)
        {
            if (this.resolved && key.Equals(this.key))
            {
                return;
            }
            this.key = key;
            this.resolved = key.Provider != null;
            this.value = this.resolved ? (T)OdbClass.LoadByKey(typeof(T), key, key.Provider, ((IOdbView)owner).Cache) : null;
        }
    }

    /// <summary>
    /// A parent's children: the stored ones whose link columns hold the parent's key, and the
    /// ones created for it in its transaction or committed since.
    /// </summary>
    public class Relation<T> : List<T> where T : class
    {
        private readonly IOdbClass parent;
        private readonly string linkProperty;
        private bool loaded;
        private ObKey lastKey;
        private Transaction lastTransaction;

        public Relation(IOdbClass parent, string linkProperty, bool loaded)
        {
            this.parent = parent;
            this.linkProperty = linkProperty;
            this.loaded = loaded;
        }

        public void DoAutoRefresh(ObKey fk)
        {
            if (!this.loaded || !fk.Equals(this.lastKey))
            {
                this.Load(fk);
            }
            this.RemoveAll(x => ((IOdbClass)x).CurrentState == OdbObjectStates.None);
            Transaction tran = this.parent.CurrentTransaction;
            IEnumerable<object> known = tran == null ? Enumerable.Empty<object>() : tran.Objects;
            // Children created in the parent's transaction reach the identity map only when it
            // ends, so the map is searched only after the transaction has changed.
            if (tran != this.lastTransaction && this.parent.Provider != null)
            {
                known = known.Concat(this.parent.Cache.Of(this.parent.Provider).Values);
            }
            this.lastTransaction = tran;
            foreach (T child in known.OfType<T>().ToList())
            {
                IOdbClass c = (IOdbClass)child;
                if (c.CurrentState != OdbObjectStates.None && fk.Equals(c.GetForeignKey(fk.GetType())) && !this.Contains(child))
                {
                    this.Add(child);
                }
            }
        }

        public void LoadRelation2(GroupLoader loader, ObKey fk, object link)
        {
            this.Load(fk);
        }

        /// <summary>
        /// The parent may go only when none of its children still links to it.
        /// </summary>
        public void CheckDelete(ObKey fk, string linkName)
        {
            this.DoAutoRefresh(fk);
            if (this.Any(x => ((IOdbClass)x).CurrentState != OdbObjectStates.Deleted))
            {
                throw new InvalidOperationException(String.Format(
                    "The object is still linked through '{0}' of a {1}.", linkName, typeof(T).Name));
            }
        }

        private void Load(ObKey fk)
        {
            this.Clear();
            this.loaded = true;
            this.lastKey = fk;
            if (fk.IsNull || this.parent.Provider == null)
            {
                return;
            }
            OdbMeta meta = OdbMeta.Of(typeof(T));
            string[] fields = typeof(T).GetProperty(this.linkProperty).GetCustomAttribute<LinkToAttribute>().LinkFields.Split(',');
            List<object> values = new List<object>();
            string where = OdbMeta.Where(fields.Select(f => meta.ColumnOfProperty[f.Trim()]), fk.Keys(), values);
            this.AddRange(GroupLoader.Load(typeof(T), this.parent.Provider, this.parent.Cache, where, values).Cast<T>());
        }
    }
}
