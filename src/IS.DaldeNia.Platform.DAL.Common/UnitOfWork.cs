
/*
 * Concrete unit of work; automatic change detection stays on unless false is passed.
 */
namespace IS.DaldeNia.Platform.DAL.Common
{
    public class UnitOfWork : UnitOfWorkBase
    {
        public UnitOfWork(bool trackerEnabled = true)
            : base(trackerEnabled)
        {
        }
    }
}
