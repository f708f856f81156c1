/*
 * Designer toolbox entry that stands in for LocalizedItems, which hides itself from the toolbox,
 * and reports that query type as the one to use.
 */
namespace Telerik.Localization.Data
{
    using System;
    using System.ComponentModel;
    using Nolics.ORMapper.Base;
    using Nolics.ORMapper.Base.Designer;

    [ToolboxItem(typeof(Nolics.ORMapper.Base.Designer.QueryToolBoxItem))]
    public class LocalizedItems_TB : Query
    {
        public override Type ActualType()
        {
            return typeof(LocalizedItems);
        }
    }
}
