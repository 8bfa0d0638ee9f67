/*
 * Gives WriteOffType records the generic AbstractDAO operations over the supplied unit of work,
 * with nothing added.
 */
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class WriteOffTypeDAO : AbstractDAO<WriteOffType>
    {
        public WriteOffTypeDAO (UnitOfWorkBase context):
			base(context)
        {
        }
    }
}
