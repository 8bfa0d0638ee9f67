/*
 * Data access for Inspector entities, adding nothing beyond the inherited AbstractDAO operations.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class InspectorDAO : AbstractDAO<Inspector>
    {
        public InspectorDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
    }
}
