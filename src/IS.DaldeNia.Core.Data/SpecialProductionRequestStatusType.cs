
namespace IS.DaldeNia.Core.Data
{
    /// <summary>Тип статуса заявки на спецпродукцию</summary>
    public class SpecialProductionRequestStatusType
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
