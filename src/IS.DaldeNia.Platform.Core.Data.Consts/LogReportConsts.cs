
namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    /// <summary>Имена реестров в журнале выборок</summary>
    public static class LogReportConsts
    {
        public const string WriteOffActMain = "Реестр актов списания";
    }
}
