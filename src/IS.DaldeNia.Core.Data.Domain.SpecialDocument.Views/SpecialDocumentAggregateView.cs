/*
 * Flat row for one form tied to an operation: the operation's id and date, and the form's id,
 * subtype name as text, series and number.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    /// <summary>Бланк, использованный в операции по автомобилю</summary>
    public class SpecialDocumentAggregateView
    {
        public DateTime OperationDate { get; set; }

        public long Id { get; set; }

        public long Operation_Id { get; set; }

        public string Subtype { get; set; }

        public string Serie { get; set; }

        public int Number { get; set; }
    }
}
