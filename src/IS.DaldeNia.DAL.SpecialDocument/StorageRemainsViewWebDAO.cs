/*
 * Gives StorageRemainsView records the generic AbstractDAO operations over the supplied unit of
 * work and adds no queries of its own.
 */
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class StorageRemainsViewWebDAO : AbstractDAO<StorageRemainsView>
    {
        public StorageRemainsViewWebDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }
    }
}
