/*
 * Receipt waybill for forms arriving at the region's storage, holding its number, date, supplier
 * and blocks. Its Inspector and OperationDate are copied into the OnStorage states that
 * SpecialDocument seeds. The block set is the inverse of
 * SpecialDocumentBlock.ReceiptInvoiceWaybill and starts empty.
 */
using System;
using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Накладная прихода на склад региона</summary>
    public class RegionReceiptInvoiceWaybill
    {
        public RegionReceiptInvoiceWaybill()
        {
            SpecialDocumentBlock = new HashSet<SpecialDocumentBlock>();
        }

        public long Id { get; set; }

        public string Number { get; set; }

        public DateTime OperationDate { get; set; }

        public virtual Inspector Inspector { get; set; }

        public virtual Supplier Supplier { get; set; }

        public virtual ICollection<SpecialDocumentBlock> SpecialDocumentBlock { get; set; }
    }
}
