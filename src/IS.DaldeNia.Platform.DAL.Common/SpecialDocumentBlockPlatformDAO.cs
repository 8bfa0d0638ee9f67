/*
 * Data access for SpecialDocumentBlock entities, using only the operations inherited from
 * AbstractDAO.
 */
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    public class SpecialDocumentBlockPlatformDAO : AbstractDAO<SpecialDocumentBlock>
    {
        public SpecialDocumentBlockPlatformDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
    }
}
