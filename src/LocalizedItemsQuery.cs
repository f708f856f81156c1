/*
 * Typed query over LocalizedItem objects that adds nothing to the base Query.
 */
using Nolics.ORMapper.Base;

namespace Telerik.Localization.Data
{
    public class LocalizedItemsQuery : Query<LocalizedItem>
    {
    }
}
