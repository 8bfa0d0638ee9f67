
namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Пользователь, вошедший в систему; задаётся приложением при входе</summary>
    public static class Current
    {
        public static long Inspectorate_Id { get; set; }

        /// <summary>Код инспекции; 0 - центральный склад региона</summary>
        public static int InspectorateCode { get; set; }

        public static bool IsMain { get; set; }
    }
}
