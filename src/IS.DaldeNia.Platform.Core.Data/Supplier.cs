
/*
 * Supplier of forms, referenced by region receipt waybills.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Поставщик спецпродукции</summary>
    public class Supplier
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
