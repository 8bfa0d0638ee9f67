using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка журнала выдачи и получения бланков</summary>
    public class GaveReceiptSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }
    }
}
