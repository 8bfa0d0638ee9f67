
/*
 * Inspectorate record with a name and a nullable numeric Code.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Инспекция (Code 0 - центральный склад региона)</summary>
    public class Inspectorate
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int? Code { get; set; }
    }
}
