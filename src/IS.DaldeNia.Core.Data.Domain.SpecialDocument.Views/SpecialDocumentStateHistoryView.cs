/*
 * Flat row pairing a form's series and number with one of its states: the state name, change date
 * and description, and the inspectorate and inspector as text. Every field except Id can be null.
 */
using System;

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    /// <summary>Состояние бланка в истории и в списке бланков с неверным состоянием</summary>
    public class SpecialDocumentStateHistoryView
    {
        public long Id { get; set; }

        public long? Inspectorate_Id { get; set; }

        public string Inspectorate { get; set; }

        public string Inspector { get; set; }

        public string Subtype { get; set; }

        public string Serie { get; set; }

        public int? Number { get; set; }

        public string State { get; set; }

        public DateTime? ChangeDate { get; set; }

        public string Description { get; set; }
    }
}
