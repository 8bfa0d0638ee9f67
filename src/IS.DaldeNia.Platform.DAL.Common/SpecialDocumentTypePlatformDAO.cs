/*
 * Data access for SpecialDocumentType entities, relying solely on operations inherited from
 * AbstractDAO.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class SpecialDocumentTypePlatformDAO : AbstractDAO<SpecialDocumentType>
    {
        public SpecialDocumentTypePlatformDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
    }
}
