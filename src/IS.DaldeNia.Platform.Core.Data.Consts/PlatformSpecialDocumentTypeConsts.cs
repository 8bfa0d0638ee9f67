
/*
 * Fixed SpecialDocumentType id, kept as a constant for comparisons.
 */
namespace IS.DaldeNia.Platform.Core.Data.Consts
{
    public static class PlatformSpecialDocumentTypeConsts
    {
        /// <summary>Свидетельство</summary>
        public const long Certificate = 1;
    }
}
