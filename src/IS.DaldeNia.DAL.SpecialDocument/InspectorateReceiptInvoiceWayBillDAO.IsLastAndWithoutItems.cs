/*
 * Two reads on inspectorate receipt waybills: whether a waybill, or one of its block rows, is
 * still the latest operation on its documents, and a plain load of a waybill by id.
 */
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public partial class InspectorateReceiptInvoiceWayBillDAO
    {
        /// <summary>
        /// Накладная (или её блок inspSpecialDocumentBlock_Id) - последняя операция с бланками: все они ещё на складе инспекции.
        /// </summary>
        public bool IsLastInspectorateReceiptInvoiceWayBill(long id, long? inspSpecialDocumentBlock_Id = null)
        {
            // Returns false as soon as one document in a row's StartNumber..EndNumber range has a
            // latest state other than OnInspectorateStorage. The latest state is the one with the
            // newest ChangeDate, with ties going to the higher SpecialDocumentStateType.Level. A
            // waybill with no rows gives true.
            return !_unitOfWork.DbSet<InspectorateSpecialDocumentBlock>()
                .Where(e => e.InspectorateReceiptInvoiceWaybill.Id == id && (inspSpecialDocumentBlock_Id == null || e.Id == inspSpecialDocumentBlock_Id))
                .Any(e => e.SpecialDocumentBlock.SpecialDocument.Any(r => r.Number >= e.StartNumber && r.Number <= e.EndNumber
                    && r.SpecialDocumentState.Any(t => t.SpecialDocumentStateType_Id != (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage
                        && t.Id == r.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id)));
        }

        public InspectorateReceiptInvoiceWaybill GetByIdWithoutItems(long id)
        {
            // Single throws when no waybill has this id; no Include is added.
            return DbSet.Single(x => x.Id == id);
        }
    }
}
