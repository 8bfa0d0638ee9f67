
namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Настройки региона (имя PlatformRegionOptionDAO в DAO спецпродукции)</summary>
    public class RegionOptionDAO : PlatformRegionOptionDAO
    {
        public RegionOptionDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
    }
}
