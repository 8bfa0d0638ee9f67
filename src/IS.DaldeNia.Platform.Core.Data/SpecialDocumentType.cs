
/*
 * Top-level document kind; each Subtype points to one.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Тип документа спецпродукции</summary>
    public class SpecialDocumentType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
