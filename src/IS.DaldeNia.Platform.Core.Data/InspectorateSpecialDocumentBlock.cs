
/*
 * A StartNumber..EndNumber range taken from one SpecialDocumentBlock and tied to one inspectorate
 * waybill, so one block can be split across several waybills.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Часть блока, выданная в инспекцию по накладной</summary>
    public class InspectorateSpecialDocumentBlock
    {
        public long Id { get; set; }

        public int? StartNumber { get; set; }

        public int? EndNumber { get; set; }

        public virtual SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        public virtual InspectorateReceiptInvoiceWaybill InspectorateReceiptInvoiceWaybill { get; set; }
    }
}
