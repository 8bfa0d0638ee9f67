using System;

namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    /// <summary>Бланк, использованный в операции по автомобилю</summary>
    public class SpecialDocumentAggregateView
    {
        public DateTime OperationDate { get; set; }
    }
}
