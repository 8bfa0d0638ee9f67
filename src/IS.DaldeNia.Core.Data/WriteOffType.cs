
/*
 * Lookup of write-off kinds, each an id and a name.
 */
namespace IS.DaldeNia.Core.Data
{
    /// <summary>Тип списания</summary>
    public class WriteOffType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
