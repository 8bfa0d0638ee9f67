
namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Состояния учёта бланков в УСМТ (настройка региона 27)</summary>
    public enum EStateId : long
    {
        EntrySD = 8,
        EntrySDCS = 9,
        SpoiledSD = 10,
        ReturnToCSReturned = 11
    }
}
