/*
 * A single numbered form within a block, with its state history in SpecialDocumentState. The full
 * constructor links the form to its block and, on request, seeds the history with an OnStorage
 * state taken from the block's receipt waybill. The computed properties read that history as it
 * stands on the object. CurrentState breaks a date tie by the state type's Level, and
 * CurrentStateByChangedate by the higher Id; both return null on an empty history. ReturnStates
 * cuts the history at the latest return to central storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>Документ (бланк) спецпродукции</summary>
    public class SpecialDocument
    {
        public SpecialDocument()
        {
            // Starting with an empty set lets the full constructor, which chains here through
            // this(), add the first state at once.
            SpecialDocumentState = new HashSet<SpecialDocumentState>();
        }

        /// <summary>Бланк блока; на складе региона он получает состояние "На складе" по накладной блока.</summary>
        public SpecialDocument(int number, string description, long specialDocumentBlock_Id, bool isOnStorage, SpecialDocumentBlock specialDocumentBlock)
            : this()
        {
            Number = number;
            Description = description;
            SpecialDocumentBlock_Id = specialDocumentBlock_Id;
            SpecialDocumentBlock = specialDocumentBlock;
            // With isOnStorage, specialDocumentBlock must be non-null, because its
            // ReceiptInvoiceWaybill is read directly; the waybill itself may be null.
            if (isOnStorage)
            {
                var waybill = specialDocumentBlock.ReceiptInvoiceWaybill;
                // The state's date is the waybill's OperationDate, or the current time when the
                // block has no waybill. The inspector is the waybill's or null, and the
                // description is null.
                SpecialDocumentState.Add(new SpecialDocumentState(waybill?.OperationDate ?? DateTime.Now,
                    (long)SpecialDocumentStateTypeEnum.OnStorage, this, null, waybill?.Inspector));
            }
        }

        public long Id { get; set; }

        public int Number { get; set; }

        public string Description { get; set; }

        public long SpecialDocumentBlock_Id { get; set; }

        public virtual SpecialDocumentBlock SpecialDocumentBlock { get; set; }

        public virtual ICollection<SpecialDocumentState> SpecialDocumentState { get; set; }

        /// <summary>
        /// This goes through the navigation, so with no block loaded it gives " 1050", and with
        /// Serie "77АБ" it gives "77АБ 1050".
        /// </summary>
        public string SerieNumber => SpecialDocumentBlock?.Serie + " " + Number;

        /// <summary>Последнее состояние: по дате, при равной дате - по уровню типа</summary>
        public SpecialDocumentState CurrentState => SpecialDocumentState
            .OrderByDescending(x => x.ChangeDate).ThenByDescending(x => x.SpecialDocumentStateType.Level).FirstOrDefault();

        /// <summary>Последнее состояние по дате, при равной дате - последнее внесённое</summary>
        public SpecialDocumentState CurrentStateByChangedate => SpecialDocumentState
            .OrderByDescending(x => x.ChangeDate).ThenByDescending(x => x.Id).FirstOrDefault();

        /// <summary>Состояния последнего возврата на центральный склад и после него</summary>
        public List<SpecialDocumentState> ReturnStates
        {
            get
            {
                // Only the ChangeDate of this latest return is used, so which of two returns with
                // the same date gets picked makes no difference.
                var returned = SpecialDocumentState
                    .Where(x => x.SpecialDocumentStateType_Id == (long)EStateId.ReturnToCSReturned)
                    .OrderByDescending(x => x.ChangeDate).FirstOrDefault();
                // With no return the result is an empty list, not null. Otherwise it holds every
                // state dated at or after the return, including the return itself and any state
                // with the same timestamp.
                return returned == null
                    ? new List<SpecialDocumentState>()
                    : SpecialDocumentState.Where(x => x.ChangeDate >= returned.ChangeDate).ToList();
            }
        }
    }
}
