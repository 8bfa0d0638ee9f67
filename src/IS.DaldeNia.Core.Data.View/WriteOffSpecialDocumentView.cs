using System;

namespace IS.DaldeNia.Core.Data.View
{
    /// <summary>Строка отчёта о списании бланков</summary>
    public class WriteOffSpecialDocumentView
    {
        public DateTime OperationDate { get; set; }
    }
}
