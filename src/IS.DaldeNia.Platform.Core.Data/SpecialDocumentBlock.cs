/*
 * A block of forms of one series, numbered StartNumber to EndNumber, with a price, one Subtype and
 * one region receipt waybill. Its SpecialDocument set holds the individual forms, and
 * InspectorateSpecialDocumentBlock holds the ranges issued from it to inspectorates; the
 * constructor starts both empty. The public static _list is shared by every instance.
 */
using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Блок бланков одной серии с номерами от StartNumber до EndNumber</summary>
    public class SpecialDocumentBlock
    {
        /// <summary>Справочник материалов, загружаемый на старте приложения</summary>
        public static List<Subtype> _list;

        public SpecialDocumentBlock()
        {
            SpecialDocument = new HashSet<SpecialDocument>();
            InspectorateSpecialDocumentBlock = new HashSet<InspectorateSpecialDocumentBlock>();
        }

        public long Id { get; set; }

        public string Serie { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public decimal? Price { get; set; }

        public bool IsCreatedInInspectorate { get; set; }

        public long Subtype_Id { get; set; }

        public virtual Subtype Subtype { get; set; }

        public virtual RegionReceiptInvoiceWaybill ReceiptInvoiceWaybill { get; set; }

        public virtual ICollection<SpecialDocument> SpecialDocument { get; set; }

        public virtual ICollection<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlock { get; set; }
    }
}
