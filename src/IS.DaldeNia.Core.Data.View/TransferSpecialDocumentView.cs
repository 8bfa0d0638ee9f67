/*
 * Report row for one form passed on, holding the operation date, the form's id, subtype, series,
 * number, price and description, and the inspectorate and inspector involved. Each row is a single
 * form, so it carries no range, count or sum.
 */
using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка отчёта о передаче бланков торгующей организации: один бланк</summary>
    public class TransferSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }

        public long SpecialDocument_Id { get; set; }

        public long? Subtype_Id { get; set; }

        public string SubType { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        public decimal? Price { get; set; }

        public string Description { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string InspectorateName { get; set; }

        public int? InspectorateCode { get; set; }

        public string InspectorName { get; set; }
    }
}
