// Stand-in for the Nolics ORMapper's metadata attributes: they name a persistent class's table,
// its columns, its key and its links, which OdbMeta reads by reflection.
using System;

namespace Nolics.ORMapper.Base
{
    public enum NControlPropertyTypes
    {
        PrimaryKey,
        Key
    }

    public enum ConstraintModes
    {
        Class
    }

    public enum QueryCondition
    {
        Equals
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NObjectAttribute : Attribute
    {
        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute(NControlPropertyTypes type)
        {
        }

        public int Ordinal { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringValueAttribute : Attribute
    {
        public string FieldName { get; set; }

        public int Length { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GuidValueAttribute : Attribute
    {
        public static object ValueToDS(Guid value)
        {
            return value == Guid.Empty ? (object)DBNull.Value : value;
        }

        public static Guid ValueFromDS(object value)
        {
            return value == null || value is DBNull ? Guid.Empty : (Guid)value;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IntegerValueAttribute : Attribute
    {
        public static object ValueToDS(int value)
        {
            return value == int.MinValue ? (object)DBNull.Value : value;
        }

        public static int ValueFromDS(object value)
        {
            return value == null || value is DBNull ? int.MinValue : Convert.ToInt32(value);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class LinkToAttribute : Attribute
    {
        public string LinkFields { get; set; }

        public bool Indexed { get; set; }

        public bool NonLazy { get; set; }

        public ConstraintModes Constraint { get; set; }

        /// <summary>
        /// Whether the load that brought the object in held more than one object.
        /// </summary>
        public static bool LoadedInGroup(GroupLoader loader, object link)
        {
            return loader.Objects.Count > 1;
        }

        /// <summary>
        /// The link's getter has already resolved it; nothing is left to do.
        /// </summary>
        public static void PreloadLink(object value)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class RelationToAttribute : Attribute
    {
        public bool Transient { get; set; }

        public string ChildLinkProperty { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class QueryProcedureAttribute : Attribute
    {
        public QueryProcedureAttribute(string name)
        {
        }

        public string ProcedureName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public QueryConditionAttribute(QueryCondition condition)
        {
        }

        public string ConditionField { get; set; }

        public bool Optional { get; set; }
    }

    public class LengthException : Exception
    {
        public LengthException(string field, int length)
            : base(String.Format("The value of '{0}' is longer than {1} characters.", field, length))
        {
        }
    }
}

namespace Nolics.ORMapper.Base.Designer
{
    /// <summary>
    /// Plain stand-in for the ORM designer's toolbox item; there is no designer here.
    /// </summary>
    public class QueryToolBoxItem
    {
    }
}
