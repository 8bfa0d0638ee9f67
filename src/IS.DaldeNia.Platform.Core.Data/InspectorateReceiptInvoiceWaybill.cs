/*
 * Waybill that issues forms to an inspectorate, holding its number and date, the two inspectors on
 * either side and the parts of blocks it carries. Each part is an InspectorateSpecialDocumentBlock
 * with its own number range. The constructor starts that set empty.
 */
using System;
using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Накладная выдачи в инспекцию</summary>
    public class InspectorateReceiptInvoiceWaybill
    {
        public InspectorateReceiptInvoiceWaybill()
        {
            InspectorateSpecialDocumentBlock = new HashSet<InspectorateSpecialDocumentBlock>();
        }

        public long Id { get; set; }

        public string Number { get; set; }

        public DateTime OperationDate { get; set; }

        /// <summary>Инспектор инспекции-получателя</summary>
        public virtual Inspector Inspector { get; set; }

        /// <summary>Инспектор, выдавший бланки</summary>
        public virtual Inspector IssueInspector { get; set; }

        public virtual ICollection<InspectorateSpecialDocumentBlock> InspectorateSpecialDocumentBlock { get; set; }
    }
}
