// Stand-in for the Nolics ORMapper's queries: a typed list filled by one SELECT whose conditions
// the query's properties declare. SQLite has no stored procedures, so the SELECT stands in for one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public abstract class Query
    {
        public abstract Type ActualType();
    }

    public class Query<T> : List<T>
    {
        private OdbDataProvider provider;

        /// <summary>
        /// When unset, the provider that the last NolicsHelper.SetConnection made.
        /// </summary>
        public OdbDataProvider Provider
        {
            get { return this.provider ?? OdbDataProvider.Default; }
            set { this.provider = value; }
        }

        /// <summary>
        /// Fills the list with the rows of T that match every condition; an optional condition
        /// whose value is null matches every row.
        /// </summary>
        public void LoadAll()
        {
            OdbQuerySerialization serInfo = new OdbQuerySerialization();
            this.nn_SaveQueryData(serInfo);
            List<object> values = new List<object>();
            List<string> terms = new List<string>();
            foreach (PropertyInfo property in this.GetType().GetProperties())
            {
                QueryConditionAttribute condition = property.GetCustomAttribute<QueryConditionAttribute>();
                if (condition == null)
                {
                    continue;
                }
                string parameter = "@p" + values.Count;
                values.Add(serInfo.Values[serInfo.Columns.IndexOf(property.Name)]);
                string term = condition.ConditionField + " = " + parameter;
                terms.Add(condition.Optional ? "(" + parameter + " IS NULL OR " + term + ")" : term);
            }
            string where = terms.Count == 0 ? String.Empty : " WHERE " + String.Join(" AND ", terms);
            this.Clear();
            this.AddRange(GroupLoader.Load(typeof(T), this.Provider, ObDataCache.Current, where, values).Cast<T>());
        }

        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
        }
    }

    public class QueryProcedure<T> : Query<T>
    {
    }
}
