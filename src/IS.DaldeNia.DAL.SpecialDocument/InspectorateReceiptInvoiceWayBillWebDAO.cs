/*
 * Serves paged lists of inspectorate receipt invoice waybills, split by whether their special
 * document blocks were created in an inspectorate. Both methods load the matching rows with
 * Inspector and IssueInspector through ToList, then apply the dynamic search filter and sort in
 * memory. They set count to the full filtered total and return one page by Skip and Take.
 */
using System.Linq;
using System.Collections.Generic;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using System.Data.Entity;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class InspectorateReceiptInvoiceWayBillWebDAO : InspectorateReceiptInvoiceWayBillDAO
    {
        public InspectorateReceiptInvoiceWayBillWebDAO(UnitOfWorkBase context) : base(context)
        {
        }

        public List<InspectorateReceiptInvoiceWaybill> GetAllGetAllForRegionWithPaging(int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, int selectTop = 1000000)
        {
            var query = DbSet
                .Where(x => x.InspectorateSpecialDocumentBlock.Any(e => e.SpecialDocumentBlock.IsCreatedInInspectorate == false))
                .Include(x => x.Inspector)
                .Include(x => x.IssueInspector).ToList()
                .WhereDynamic(searchBy, searchByType).OrderDynamic(sortBy, defaultSortBy);

            // Users for whom Current.IsMain is false see only waybills whose inspector belongs to
            // their own inspectorate. This filter runs after sorting, so the sort order is kept.
            if (!Current.IsMain)
            {
                query = query.Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id).ToList();
            }

            count = query.ToList().Count;

            return query.Skip(start).Take(limit).ToList();
        }

        public List<InspectorateReceiptInvoiceWaybill> GetAllWitoutCentralControlWithPaging(long Inspectorate_Id, int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, int selectTop = 1000000)
        {
            var result = DbSet
                .Where(x => x.Inspector.Inspectorate_Id == Inspectorate_Id &&
                            x.InspectorateSpecialDocumentBlock.Any(e => e.SpecialDocumentBlock.IsCreatedInInspectorate == true))
                .Include(x => x.Inspector)
                .Include(x => x.IssueInspector).ToList()
                .WhereDynamic(searchBy, searchByType)
                .OrderDynamic(sortBy, defaultSortBy).ToList();

            count = result.Count;

            // A start beyond the total falls back to the first page: with count 15, start 20 and
            // limit 10, the first 10 rows come back.
            return result.Skip(start > count ? 0 : start).Take(limit).ToList();
        }
    }
}
