/*
 * Reads regional receipt invoice waybills for the current user's inspectorate, either as a page
 * filtered and sorted in memory or as a single untracked row by id.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class RegionReceiptInvoiceWaybillWebDAO : RegionReceiptInvoiceWaybillDAO
    {
        public RegionReceiptInvoiceWaybillWebDAO(UnitOfWorkBase context) : base(context)
        {
        }

        public List<RegionReceiptInvoiceWaybill> GetAllRegionWithPaging(int start, int limit, string sortBy, string defaultSortBy, out int count, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType, int selectTop = 1000000)
        {
            // Supplier and Inspector are loaded with the rows. ToList materialises them so that
            // WhereDynamic and OrderDynamic run in memory, and count is taken before paging.
            var rez = DbSet.Where(x => x.Inspector.Inspectorate_Id == Current.Inspectorate_Id).Include(x => x.Supplier).Include(x => x.Inspector).ToList()
                           .WhereDynamic(searchBy, searchByType).OrderDynamic(sortBy, defaultSortBy).ToList();

            count = rez.Count;

            rez = rez.Skip(start).Take(limit).ToList();

            return rez;
        }

        public RegionReceiptInvoiceWaybill GetByIdForGet(long id)
        {
            // Reads from DbSetView without change tracking and yields null when no row has the id.
            return DbSetView.AsNoTracking().FirstOrDefault(x => x.Id == id);
        }
    }
}
