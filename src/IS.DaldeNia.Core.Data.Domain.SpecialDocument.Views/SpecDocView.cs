
namespace IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views
{
    /// <summary>Расход бланков: количество по наименованию и состоянию</summary>
    public class SpecDocView
    {
        public string Name { get; set; }

        public string State { get; set; }

        public int Quantity { get; set; }
    }
}
