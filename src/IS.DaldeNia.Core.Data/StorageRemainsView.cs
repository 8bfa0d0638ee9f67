
/*
 * Stock row for one inspectorate, subtype and block range: opening residue, receipts, expense and
 * closing residue, each a nullable count stored as given, with no arithmetic between them here.
 */
namespace IS.DaldeNia.Core.Data
{
    /// <summary>Остаток бланков на складе по материалу и блоку за период</summary>
    public class StorageRemainsView
    {
        public long Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string Inspectorate { get; set; }

        public long? Subtype_Id { get; set; }

        public string Subtype { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public int? StartResidue { get; set; }

        public int? Receipt { get; set; }

        public int? Expense { get; set; }

        public int? Residue { get; set; }
    }
}
