/*
 * Queries special document blocks in two ways: a page of blocks for one receipt invoice waybill,
 * and the inspectorate blocks whose documents currently sit on inspectorate storage or are
 * declared unfit.
 */
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SpecialDocumentBlockWebDAO : SpecialDocumentBlockDAO
    {
        public SpecialDocumentBlockWebDAO(UnitOfWorkBase context)
            : base(context)
        {
        }
        public List<SpecialDocumentBlock> GetAllByRegionReceipInvoiceId(long id, int start, int limit,
            string sortBy, string defaultSortBy, out int count,
            IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, int selectTop = 1000000)
        {
            // Rows are materialised before WhereDynamic and OrderDynamic, so filtering and sorting
            // happen in memory. Count is the filtered total before Skip and Take.
            var query = DbSetView.Where(x => x.ReceiptInvoiceWaybill.Id == id)
                .ToList().WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortBy, defaultSortBy).ToList();

            count = query.Count;

            return query.Skip(start).Take(limit).ToList();
        }

        public List<InspectorateSpecialDocumentBlock> GetInspectorateBlockForWriteOff(long subtypeId, long Inspectorate_Id, long? block_Id = null)
        {
            // A row matches in either of two cases. In the first, block_Id is given and equals its
            // block id. In the second, its block has the subtype, its waybill's inspector is in
            // the inspectorate, and some document's latest state is OnInspectorateStorage or
            // DeclareByUnfitness, recorded by an inspector of that inspectorate. The two branches
            // are joined by OR, so a given block_Id adds to the subtype matches rather than
            // replacing them.
            var result = _unitOfWork.DbSet<InspectorateSpecialDocumentBlock>()
                .Where(x => (block_Id != null && x.SpecialDocumentBlock.Id == block_Id) || (x.SpecialDocumentBlock.Subtype_Id == subtypeId && x.InspectorateReceiptInvoiceWaybill.Inspector.Inspectorate_Id == Inspectorate_Id
                    && x.SpecialDocumentBlock.SpecialDocument.Any(y =>
                    y.SpecialDocumentState.FirstOrDefault(z =>
                        (z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.OnInspectorateStorage || z.SpecialDocumentStateType_Id == (long)SpecialDocumentStateTypeEnum.DeclareByUnfitness)
                        && z.Id == y.SpecialDocumentState
                            .OrderByDescending(u => u.ChangeDate).ThenByDescending(a => a.SpecialDocumentStateType.Level)
                            .FirstOrDefault().Id
                        && z.Inspector.Inspectorate_Id == Inspectorate_Id) != null)))
                .Include(x => x.SpecialDocumentBlock)
                .ToList();

            result = RemoveInspectorateSubBlocks(result);

            return result;
        }
    }
}
