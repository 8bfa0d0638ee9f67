using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка отчёта о передаче бланков</summary>
    public class TransferSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }
    }
}
