/*
 * Runs the sf_Loc_Items stored procedure and returns its rows as LocalizedItem objects, filtered
 * by an application name and an item Guid. The two properties become query conditions, and
 * GetResults is the shortcut that sets both and loads all rows.
 */
namespace Telerik.Localization.Data
{
    using System;
    using Nolics.ORMapper.Base;
    using System.ComponentModel;

    [ToolboxItem(false)]
    [QueryProcedure("LocalizedItems", ProcedureName="sf_Loc_Items")]
    public class LocalizedItems : QueryProcedure<Telerik.Localization.Data.LocalizedItem>
    {
        #region Constructors
        public LocalizedItems() : base() { }
        #endregion

        #region Control properties
        private string _fld__Application;

        /// <summary>
        /// Required equality condition on the Application column, limited to 50 characters.
        /// </summary>
        [QueryCondition(QueryCondition.Equals, ConditionField="Application")]
        [StringValue(Length=50)]
        public virtual string Application
        {
            get {return _fld__Application;}
            set { _fld__Application = value;}
        }

        private System.Guid _fld__ItemID;

        [GuidValue]
        [QueryCondition(QueryCondition.Equals, ConditionField="ItemID", Optional=true)]
        public virtual System.Guid ItemID
        {
            get {return _fld__ItemID;}
            set { _fld__ItemID = value;}
        }
        #endregion

        #region Serialization
        protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
            base.nn_SaveQueryData(serInfo);
            // A query parameter has no original value, so the current value is passed in both
            // positions.
            serInfo.SetValue("Application", this, _fld__Application, _fld__Application, typeof(string));
            serInfo.SetValue("ItemID", this, GuidValueAttribute.ValueToDS(_fld__ItemID), GuidValueAttribute.ValueToDS(_fld__ItemID), typeof(System.Guid));

        }
        #endregion
		
		#region Call static function
		/// <summary>
		/// Returns a query object that has already loaded every matching row.
		/// </summary>
		public static LocalizedItems GetResults(string p__Application, System.Guid p__ItemID){
            LocalizedItems retval = new LocalizedItems();
            retval.Application = p__Application;
            retval.ItemID = p__ItemID;
            retval.LoadAll();
            return retval;
		}
        #endregion
    }
}
