/*
 * Region option DAO that adds lookup of a single RegionOption by id.
 */
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Настройки региона</summary>
    public class PlatformRegionOptionDAO : AbstractDAO<RegionOption>
    {
        public PlatformRegionOptionDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        public RegionOption Get(long id)
        {
            // Throws if no row or several rows match the id; it never returns null.
            return DbSet.Single(x => x.Id == id);
        }
    }
}
