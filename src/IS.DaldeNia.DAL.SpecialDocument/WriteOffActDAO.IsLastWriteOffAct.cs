using System.Linq;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public partial class WriteOffActDAO
    {
        /// <summary>
        /// Акт списания последний для своих бланков (или для бланков строки itemId): после даты акта у них нет других операций.
        /// </summary>
        public bool IsLastWriteOffAct(long actId, long? itemId = null)
        {
            // A document counts when its number is inside the item's inclusive range and it has a
            // state dated after the act's OperationDate. States on that exact date don't count.
            // With itemId null, every item is checked. An act with no items gives true.
            return !_unitOfWork.DbSet<WriteOffItem>()
                .Where(i => i.WriteOffAct.Id == actId && (itemId == null || i.Id == itemId))
                .Any(i => i.SpecialDocumentBlock.SpecialDocument.Any(d => d.Number >= i.StartNumber && d.Number <= i.EndNumber
                    && d.SpecialDocumentState.Any(s => s.ChangeDate > i.WriteOffAct.OperationDate)));
        }
    }
}
