
/*
 * Ids of state types used in code, cast to long for SpecialDocumentStateType_Id.
 */
namespace IS.DaldeNia.Platform.Core.Data
{
    public enum SpecialDocumentStateTypeEnum : long
    {
        OnStorage = 1,
        OnInspectorateStorage = 2,
        DeclareByUnfitness = 5
    }
}
