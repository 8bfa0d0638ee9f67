
/*
 * Region setting stored as a name with its value as text.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Настройка региона</summary>
    public class RegionOption
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string ValueData { get; set; }
    }
}
