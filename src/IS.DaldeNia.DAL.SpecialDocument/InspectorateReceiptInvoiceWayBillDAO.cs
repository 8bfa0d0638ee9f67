/*
 * Data access for inspectorate receipt-invoice waybills: queries load waybills with their
 * inspector, issuing inspector and special-document blocks eagerly included, filtered by id,
 * inspectorate or block origin. GetBusy and GetBusyList judge each special document's latest
 * state, and Delete uses that rule through IsLastInspectorateReceiptInvoiceWayBill before removing
 * the blocks first and then the waybill, all through the shared unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using System.Data.Entity;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Enum;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.DAL.SpecialDocument.Interface;

namespace IS.DaldeNia.DAL.SpecialDocument
{
	public partial class InspectorateReceiptInvoiceWayBillDAO : AbstractDAO<InspectorateReceiptInvoiceWaybill>, IInspectorateReceiptInvoiceWayBillDAO
	{
		public InspectorateReceiptInvoiceWayBillDAO(UnitOfWorkBase context)
			: base(context)
		{
		}

		/// <summary>
		/// Default eager-load shape used by GetById, reaching from each block down to its
		/// documents' state types so state checks need no further queries.
		/// </summary>
		protected override IQueryable<InspectorateReceiptInvoiceWaybill> DbSetView
		{
			get
			{
				return DbSet.Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.Subtype))
					.Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.SpecialDocument.Select(r => r.SpecialDocumentState.Select(t => t.SpecialDocumentStateType))))	
					.Include(x => x.Inspector).Include(x => x.IssueInspector);
			}
		}

		public InspectorateReceiptInvoiceWaybill GetByIdForShow(long id)
		{
			InspectorateReceiptInvoiceWaybill waybill = DbSet.Where(x => x.Id == id).Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.Subtype)).Include(x=> x.Inspector).Include(x => x.IssueInspector).Single();
			// The result is discarded; the query only loads the related production requests and
			// their blocks into the shared unit of work's context.
			_unitOfWork.DbSet<SpecialProductionRequest>().Where(x => x.InspectorateReceiptInvoiceWaybill.Id == id).Include(x => x.SpecialProductionRequestBlocks.Select(e => e.Subtype)).Include(x => x.SpecialProductionRequestBlocks.Select(y => y.SpecialProductionRequest)).ToList();
			return waybill;
		}

		public override List<InspectorateReceiptInvoiceWaybill> GetAll()
		{
			return DbSet.Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.Subtype)).Include(x => x.Inspector).Include(x => x.IssueInspector).ToList();
		}

		public List<InspectorateReceiptInvoiceWaybill> GetAll(long Inspectorate_Id)
		{
			return DbSet.Where(x=>x.Inspector.Inspectorate_Id == Inspectorate_Id).Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.Subtype)).Include(x => x.Inspector).Include(x => x.IssueInspector).ToList();
		}

		public long GetRegionWayBillId(long inspectorateWayBill_Id)
		{
			// Single throws unless exactly one waybill matches, and First throws when it has no
			// blocks; the region waybill is read from the first block only.
			return DbSet.Include(x => x.InspectorateSpecialDocumentBlock.Select(e => e.SpecialDocumentBlock.ReceiptInvoiceWaybill)).Where(x => x.Id == inspectorateWayBill_Id).
				Single().InspectorateSpecialDocumentBlock.First().SpecialDocumentBlock.ReceiptInvoiceWaybill.Id;
		}

		public List<InspectorateReceiptInvoiceWaybill> GetAllForRegion()
		{
			// Keeps waybills with at least one block not created in the inspectorate.
			var query = DbSet.Where(x => x.InspectorateSpecialDocumentBlock.Any(e=>e.SpecialDocumentBlock.IsCreatedInInspectorate == false)).Include(x => x.Inspector).Include(x => x.IssueInspector);
			// When Current is not main, the list is narrowed to Current's inspectorate.
			if (Current.IsMain == false)
			{
				query = query.Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id);
			}
			return query.ToList();
		}

		//Центральный контроль
		public List<InspectorateReceiptInvoiceWaybill> GetAllWitoutCentralControl(long Inspectorate_Id)
		{
			// Keeps waybills from the given inspectorate with at least one block that was created
			// in the inspectorate.
			return DbSet.Where(x => x.Inspector.Inspectorate_Id == Inspectorate_Id && x.InspectorateSpecialDocumentBlock.Any(e => e.SpecialDocumentBlock.IsCreatedInInspectorate == true)).Include(x => x.Inspector).Include(x => x.IssueInspector).ToList();
		}
		
		public override InspectorateReceiptInvoiceWaybill GetById(long id)
		{
			try
			{
				return DbSetView.Include(x => x.IssueInspector.Inspectorate).Single(x => x.Id == id); ;
			}
			catch (Exception ex)
			{
				// Any failure, including a missing or duplicate id, is rethrown as
				// ApplicationException carrying only the original message text.
				throw new ApplicationException(string.Format("Ошибка при получение объекта {0}.{1}", DbSetView.GetType(), ex.Message));
			}
		}

		//проверяем находится ли накладная в статусе занят для отображения формы с заблокированными полями
		public bool GetBusy(long wayBillId)
		{
			bool isBusy = false;
			// A document counts if its number lies within a block's StartNumber..EndNumber and its
			// latest state is not OnInspectorateStorage. Latest means newest ChangeDate, ties
			// broken by higher Level: two states with the same date and levels 1 and 3 resolve to
			// level 3.
			var waybill = base.DbSet.Where(x => x.Id == wayBillId && x.InspectorateSpecialDocumentBlock.Any(e => e.SpecialDocumentBlock.SpecialDocument.Any(r => r.Number >= e.StartNumber && r.Number <= e.EndNumber && r.SpecialDocumentState.Any(t => t.SpecialDocumentStateType_Id != (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage && t.Id ==
				r.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id)))).ToList();
			if (waybill.Count > 0)
			{ isBusy = true; }
			return isBusy;
		}

		public List<IS.DaldeNia.Platform.Core.Data.SpecialDocument> GetBusyList(long wayBillId)
		{
			InspectorateReceiptInvoiceWaybill waybill = GetById(wayBillId);
		    // Same latest-state rule as GetBusy, but returns the documents themselves rather than
		    // a flag.
		    return this._unitOfWork.DbSet<IS.DaldeNia.Platform.Core.Data.SpecialDocument>().Where(x => x.SpecialDocumentBlock.InspectorateSpecialDocumentBlock.Any(e => e.InspectorateReceiptInvoiceWaybill.Id == wayBillId && x.Number >= e.StartNumber && x.Number <= e.EndNumber && x.SpecialDocumentState.Any(t => t.SpecialDocumentStateType_Id != (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage && t.Id ==
				x.SpecialDocumentState.OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level).FirstOrDefault().Id))).ToList();

		}

		public List<InspectorateReceiptInvoiceWaybill> Get(ReceiptInvoiceWayBillType type, long idInspectorate)
		{
			return new List<InspectorateReceiptInvoiceWaybill>();
		}

		public override void Delete(long id)
		{
			var res = GetById(id);
			// Deletion is refused unless this is the last waybill with no later operations.
			if (IsLastInspectorateReceiptInvoiceWayBill(id) == false)
			{
				throw new NotImplementedException("Нельзя удалить накладную выдачи в инспекцию, т.к. она не является последней или после прихода в инспекцию есть другие операции");
			}
			// The count is fixed before the loop and index 0 is deleted each pass, so it runs once
			// per block present at the start.
			for (int i = 0, j = res.InspectorateSpecialDocumentBlock.Count; i < j; i++)
			{
				new InspectorateSpecialDocumentBlockDAO(_unitOfWork).Delete(res.InspectorateSpecialDocumentBlock.ElementAt(0).Id);
			}
			// The waybill itself is removed only after its blocks.
			DbSet.Remove(GetByIdWithoutItems(id));
		}
		
	}
}
