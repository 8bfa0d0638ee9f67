/*
 * Data access for regional receipt waybills. It builds Entity Framework queries over DbSet and
 * eagerly loads each waybill's blocks with their subtypes, its inspector and, in most queries, its
 * supplier. It can limit lists to the inspectorate of Current, turns any failed delete into an
 * ApplicationException, and checks whether a waybill's documents have reached a state set by
 * another inspectorate.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.DAL.Common;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    /// <summary>
    /// Накладная региона ДТН
    /// </summary>
    public class RegionReceiptInvoiceWaybillDAO : AbstractDAO<RegionReceiptInvoiceWaybill>
    {
        public RegionReceiptInvoiceWaybillDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Base query for GetById. It loads the blocks with their subtypes, the inspector and the
        /// supplier together with each waybill.
        /// </summary>
        protected override IQueryable<RegionReceiptInvoiceWaybill> DbSetView
        {
            get
            {
                return DbSet
                    .Include(x => x.SpecialDocumentBlock.Select(e => e.Subtype))
                    .Include(x => x.Inspector)
                    .Include(x => x.Supplier);
            }
        }

        public override RegionReceiptInvoiceWaybill GetById(long id)
        {
            // Adds each block's documents and their states with state types on top of DbSetView.
            // Returns null when no waybill has this id.
            return DbSetView.Include(x => x.SpecialDocumentBlock.Select(e => e.SpecialDocument.Select(t => t.SpecialDocumentState.Select(y => y.SpecialDocumentStateType))))
                .FirstOrDefault(x => x.Id == id);
        }

        public RegionReceiptInvoiceWaybill GetByIdOnSpecBlock(long idBlock)
        {
            // Queries DbSet with no includes. Single throws when no waybill contains the block, or
            // when more than one does.
            return DbSet.Single(x => x.SpecialDocumentBlock.Any(e=>e.Id==idBlock));
        }

        public override List<RegionReceiptInvoiceWaybill> GetAll()
        {
            // The same includes as DbSetView except Supplier, so the supplier is not eagerly
            // loaded in this list.
            return DbSet.Include(x => x.SpecialDocumentBlock.Select(e => e.Subtype))
                .Include(x => x.Inspector)
                .ToList();
        }

        public List<RegionReceiptInvoiceWaybill> GetAllRegion()
        {
            // Keeps only waybills whose inspector belongs to the same inspectorate as Current.
            return DbSet
                .Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id)
                .Include(x => x.Supplier)
                .Include(x => x.SpecialDocumentBlock.Select(e => e.Subtype))
                .Include(x => x.Inspector)
                .ToList();
        }

        public override void DeleteAndCommit(long id)
        {
            try
            {
                Delete(id);
                _unitOfWork.SaveChanges();
            }
            catch (Exception e)
            {
                // Any failure from Delete or SaveChanges is rethrown as an ApplicationException,
                // with the original exception kept as the inner exception.
                throw new ApplicationException("Невозможно удалить запись. Вероятно, запись используется другими таблицами.", e);
            }
        }

        public bool GetChildWayBill(long wayBill_Id)
        {
            // For each document, only its latest state counts, meaning the state whose type has
            // the highest Level. The check is true when that state is neither OnStorage nor
            // DeclareByUnfitness and was set by an inspector of another inspectorate. For example,
            // with states at levels 1 and 3, only the level-3 state is tested.
            if (DbSet.Where(x => x.SpecialDocumentBlock
                .Any(e => e.SpecialDocument.Any(r => r.SpecialDocumentState.Any(t => t.SpecialDocumentStateType_Id != (long)SpecialDocumentStateTypeEnum.OnStorage && t.SpecialDocumentStateType_Id != (long)SpecialDocumentStateTypeEnum.DeclareByUnfitness &&
                    t.Inspector.Inspectorate_Id != Current.Inspectorate_Id && t.Id == r.SpecialDocumentState
                        .OrderByDescending(u => u.SpecialDocumentStateType.Level)
                        .FirstOrDefault().Id))) && x.Id == wayBill_Id).ToList().Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
