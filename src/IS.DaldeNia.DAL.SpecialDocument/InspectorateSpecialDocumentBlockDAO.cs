/*
 * Data access for inspectorate blocks, each of which covers a StartNumber–EndNumber range of
 * documents inside a parent special-document block. Reads go through DbSetView, so the parent
 * block, its subtype and its documents come loaded with each entity. Two lookups find another
 * inspectorate block of the same parent whose range overlaps a given one and return that block's
 * receipt waybill. Two deletion paths first roll back the states of the documents in the block's
 * range and then remove the block, using the local collection for unsaved entities whose Id is 0.
 */
namespace IS.DaldeNia.DAL.SpecialDocument
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.DAL.Common.InspectorateReceiptInvoiceWayBill;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;
    using IS.DaldeNia.Platform.DAL.Common.SpecialDocument;

    public class InspectorateSpecialDocumentBlockDAO : AbstractDAO<InspectorateSpecialDocumentBlock>,
                                              IInspectorateSpecialDocumentBlockDAO
    {
        public InspectorateSpecialDocumentBlockDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Base query for every read in this class, so that range filtering over
        /// SpecialDocumentBlock.SpecialDocument needs no extra loading.
        /// </summary>
        protected override IQueryable<InspectorateSpecialDocumentBlock> DbSetView
        {
            get
            {
                return
                    DbSet.Include(x => x.SpecialDocumentBlock.Subtype).Include(
                        x => x.SpecialDocumentBlock.SpecialDocument);
            }
        }

        public InspectorateReceiptInvoiceWaybill GetOtherReceiptInvoiceWaybill(
            int startNumber, int endNumber, long specialDocumentBlockId, long blockId)
        {
            // The three clauses catch every overlap: the requested start falls inside an existing
            // range, the requested end does, or the existing range lies within the requested one.
            // For example, existing 10–20 matches a request for 15–25 by the first clause and a
            // request for 5–30 by the third. The Id filter excludes the block being edited.
            var entity =
                this.DbSetView.Include(x => x.InspectorateReceiptInvoiceWaybill).FirstOrDefault(
                    x =>
                    ((x.StartNumber <= startNumber && x.EndNumber >= startNumber)
                     || (x.StartNumber <= endNumber && x.EndNumber >= endNumber)
                     || (x.StartNumber >= startNumber && x.EndNumber <= endNumber))
                    && x.SpecialDocumentBlock.Id == specialDocumentBlockId && x.Id != blockId);
            // Null means no overlapping block, so the range is free within this parent block.
            if (entity != null)
            {
                return blockId != entity.Id ? entity.InspectorateReceiptInvoiceWaybill : null;
            }

            return null;
        }

        public override void Delete(long id)
        {
            // The block's waybill must be loaded here, because its Id feeds the last-operation
            // check.
            var item = GetById(id);
            var stateDao = new SpecialDocumentStateDAO(_unitOfWork);

            var isLast =
                new InspectorateReceiptInvoiceWayBillDAO(this._unitOfWork).IsLastInspectorateReceiptInvoiceWayBill(
                    item.InspectorateReceiptInvoiceWaybill.Id, id);

            // Deletion is allowed only while this issue to the inspectorate is the latest waybill
            // operation for the block.
            if (!isLast)
            {
                throw new NotImplementedException(
                    "Нельзя удалить блок спецпродукции, т.к. выдача в инспекцию не является последней операцией");
            }

            //// Не считать историю изменений.
            this._unitOfWork.TrackerEnabled(false);

            // Only documents numbered within this block's own range have their current state
            // rolled back.
            foreach (var subitem in
                item.SpecialDocumentBlock.SpecialDocument.Where(
                    x => x.Number >= item.StartNumber && x.Number <= item.EndNumber))
            {
                // Если в последнем состоянии была "выдать в производстве", то для отмены предыдущего состояния нельзя устанавливать SpecialDocumentId;
                if (subitem.CurrentState != null && subitem.CurrentState.Id != 0
                    && subitem.CurrentState.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage)
                {
                    stateDao.DeleteFromLocal(subitem.CurrentState);
                }
                else if (subitem.CurrentState != null)
                {
                    stateDao.Delete(subitem.CurrentState);
                }
            }

            // History tracking is switched back on before the block is removed, so the removal
            // itself is recorded.
            this._unitOfWork.TrackerEnabled(true);
            // An unsaved block (Id 0) exists only in the context's local collection, so it is
            // removed from there.
            if (item.Id != 0)
            {
                DbSet.Remove(item);
            }
            else
            {
                DbSet.Local.Remove(item);
            }
        }

        /// <summary>
        /// Удаление из локальной коллекции.
        /// </summary>
        /// <param name="entity">Информация для удаления.</param>
        /// <param name="isCentral">Признак центрального таба.</param>
        /// <param name="wasCheckIsLastReceiptWayBill">Была ли проверка на то, является ли Инспекторская ТТН последей для блока.</param>        
        public void DeleteBlockFromLocal(InspectorateSpecialDocumentBlock entity, bool isCentral, bool wasCheckIsLastReceiptWayBill)
        {
            // The issue states are undone only for blocks on the central tab that were not created
            // in the inspectorate, and only if the caller has not already checked that the waybill
            // is the last one.
            if (isCentral && !entity.SpecialDocumentBlock.IsCreatedInInspectorate && !wasCheckIsLastReceiptWayBill)
            {
                if (isCentral && !entity.SpecialDocumentBlock.IsCreatedInInspectorate)
                {
                    foreach (var subitem in
                        entity.SpecialDocumentBlock.SpecialDocument.Where(
                            x => x.Number >= entity.StartNumber && x.Number <= entity.EndNumber))
                    {
                        new SpecialDocumentDAO(_unitOfWork).UndoIssueBeforeState(subitem);
                    }
                }
            }

            // Same split as in Delete: saved entities are removed through the set and unsaved ones
            // from the local collection.
            if (entity.Id != 0)
            {
                DbSet.Remove(entity);
            }
            else
            {
                DbSet.Local.Remove(entity);
            }
        }

        public InspectorateReceiptInvoiceWaybill GetOtherIssueReceiptInvoiceWaybill(
            int startNumber, int endNumber, long specialDocumentBlockId, long blockId)
        {
            // Same overlap test as GetOtherReceiptInvoiceWaybill, but without explicitly including
            // the waybill navigation.
            var entity =
                this.DbSetView.FirstOrDefault(
                    x =>
                    ((x.StartNumber <= startNumber && x.EndNumber >= startNumber)
                     || (x.StartNumber <= endNumber && x.EndNumber >= endNumber)
                     || (x.StartNumber >= startNumber && x.EndNumber <= endNumber))
                    && x.SpecialDocumentBlock.Id == specialDocumentBlockId && x.Id != blockId);
            if (entity != null)
            {
                return blockId != entity.Id ? entity.InspectorateReceiptInvoiceWaybill : null;
            }

            return null;
        }

        /// <summary>
        /// Список инспекторских блоков по Id TTН
        /// </summary>
        public List<InspectorateSpecialDocumentBlock> GetListByInspectorateReceiptInvoiceId(long? id)
        {
            return DbSetView.Where(x => x.InspectorateReceiptInvoiceWaybill.Id == id).ToList();
        }

        public IQueryable<SpecialDocumentBlock> GetListSpecDockBlockByInspectorateReceiptInvoiceId(long? id)
        {
            // Returns a deferred query that runs only when the caller enumerates it, in this DAO's
            // context.
            return DbSetView.Where(x => x.InspectorateReceiptInvoiceWaybill.Id == id).Select(x => x.SpecialDocumentBlock);
        } 
    }
}
