
/*
 * One material within a document type, with a display name, a full print name, an item analytic
 * code, an IsAllowedIssue flag, and its type both by id and by navigation.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Материал (подтип) спецпродукции</summary>
    public class Subtype
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string NameForPrintFull { get; set; }

        public string ItemAnaliticCode { get; set; }

        public bool IsAllowedIssue { get; set; }

        public long SpecialDocumentType_Id { get; set; }

        public virtual SpecialDocumentType SpecialDocumentType { get; set; }
    }
}
