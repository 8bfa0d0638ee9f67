/*
 * Builds raw SQL over table-valued functions to page special document views, either for the region
 * or for one inspectorate. Each method assembles a query text and optionally appends a
 * caller-supplied WHERE continuation. It runs that text once wrapped in SELECT COUNT to fill
 * count, then again through GetPaging with start, limit and sort to get the page. The arguments
 * passed after each query text follow the order of its {n} placeholders. GetQueryFilterSearch
 * turns individual field filters into a WHERE clause, quoting text values through
 * EscapeSqlLiteral.
 */
using System;
using System.Collections.Generic;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Core.Data;
using System.Linq;
using System.Text;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class SpecialDocumentViewWebDAO : AbstractDAO<SpecialDocumentView>
    {
        public SpecialDocumentViewWebDAO(UnitOfWorkBase context) : base(context)
        {

        }

        public List<SpecialDocumentView> GetSpecialDocumentForRegionViewWithPaging(DateTime startDate, DateTime endDate, int start, int limit, string sort, string search, out int count)
        {
            // Widening to the start of the first day and the end of the last makes both dates
            // whole, inclusive days.
            startDate = DateHelper.StartOfDay(startDate);
            endDate = DateHelper.EndOfDay(endDate);

            var query = "Select * From fnSpecialDocumentForRegion({0},{1})";
            if (!string.IsNullOrWhiteSpace(search))
            {
                // The search text follows the always-true condition directly, so it must continue
                // a WHERE clause, for example by starting with AND.
                query += "WHERE (1 = 1)" + search;
            }

            // The count runs over the same filtered query as a subquery, so it is the total before
            // paging.
            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t", startDate, endDate).First();

            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(GetPaging(query, start, limit, sort), startDate, endDate).ToList();
        }

        public List<SpecialDocumentView> GetSpecialDocumentViewWithPaging(long InspectorateId, DateTime startDate, DateTime endDate, int start, int limit, string sort, string search, out int count)
        {
            startDate = DateHelper.StartOfDay(startDate);
            endDate = DateHelper.EndOfDay(endDate);

            var query = "Select * From fnSpecialDocument({0},{1},{2})";
            if (!string.IsNullOrWhiteSpace(search))
            {
                query += "WHERE (1 = 1)" + search;
            }

            count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(*) FROM (" + query + ") t", startDate, endDate, InspectorateId).First();

            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(GetPaging(query, start, limit, sort), startDate, endDate, InspectorateId).ToList();
        }

        public List<SpecialDocumentView> GetSpecialDocumentViewWithPaging(long InspectorateId, int InspectorateCode, DateTime startDate,
            DateTime endDate, string name,
            string serie, string number, string state, string regionWaybillNumber,string waybillNumber, long? id,
            int start, int limit, string sort, string search, out int count)
        {
            // An InspectorateCode of 0 selects the region-wide function with two parameters. Any
            // other code selects the inspectorate function, which also takes InspectorateId.
            var queryFunc = InspectorateCode == 0 ? "fnSpecialDocumentSearchForRegion" : "fnSpecialDocumentSearch"; 
            var queryParam = InspectorateCode == 0 ?  "({0},{1})" : "({0},{1},{2})";

            var query = "Select * From " + queryFunc + queryParam;
            var   queryFilterSearch = GetQueryFilterSearch(InspectorateId, InspectorateCode, startDate, endDate, name, serie, number, state,regionWaybillNumber,waybillNumber, id);

            if (!string.IsNullOrWhiteSpace(search))
            {
                // When the field filters produced no WHERE clause, an always-true one is added so
                // that search can start with AND. Otherwise search is appended straight after the
                // filters.
                queryFilterSearch += (string.IsNullOrWhiteSpace(queryFilterSearch) ? "WHERE (1 = 1)" : "") + search;
            }
            if (InspectorateCode == 0)
            {
                count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(Id) FROM (" + query + queryFilterSearch + ") t", startDate, endDate, InspectorateId).First();
            }
            else
            {
                count = _unitOfWork.ExecuteQuery<int>("SELECT COUNT(Id) FROM (" + query + queryFilterSearch + ") t", startDate, endDate,InspectorateId).First();
            }

            if (InspectorateCode == 0){
               // The region branch passes only the two dates, matching the two placeholders of the
               // region function.
               return _unitOfWork.ExecuteQuery<SpecialDocumentView>(GetPaging(query + queryFilterSearch, start, limit, sort), startDate, endDate).ToList();
            }
            else{
            return _unitOfWork.ExecuteQuery<SpecialDocumentView>(GetPaging(query + queryFilterSearch, start, limit, sort), startDate, endDate,InspectorateId).ToList();
            }
        }

        protected internal string GetQueryFilterSearch(long InspectorateId, int InspectorateCode, DateTime startDate, DateTime endDate, string name,
            string serie, string number, string state, string regionWaybillNumber,string waybillNumber,  long? id)
        {
            // Each non-empty text filter adds a condition followed by AND; the id filter adds no
            // AND after it.
            var stringBuilder = new StringBuilder(" WHERE ");

            if (!string.IsNullOrWhiteSpace(name))
            {
                stringBuilder.Append("Name like('%"+EscapeSqlLiteral(name)+"%') AND ");
            }
            if (!string.IsNullOrWhiteSpace(serie))
            {
                stringBuilder.Append("Serie like('%"+EscapeSqlLiteral(serie)+"%') AND ");
            }
            if (!string.IsNullOrWhiteSpace(number))
            {
                stringBuilder.Append("NumberFormatted like('%"+EscapeSqlLiteral(number)+"%') AND ");
            }
            if (!string.IsNullOrWhiteSpace(state))
            {
                stringBuilder.Append("State ='"+EscapeSqlLiteral(state) +"' AND ");
            }

            if (!string.IsNullOrWhiteSpace(regionWaybillNumber))
            {
                stringBuilder.Append("RegionWaybillNumber like('%" + EscapeSqlLiteral(regionWaybillNumber)+ "%') AND ");
            }
            if (!string.IsNullOrWhiteSpace(waybillNumber))
            {
                stringBuilder.Append("Waybill like('%" + EscapeSqlLiteral(waybillNumber) + "%') AND ");
            }
            if (id.HasValue)
            {
                stringBuilder.Append(string.Format("Id ={0}",id));
            }

            // With no filters, the result is an empty string. Otherwise the trailing AND within
            // the last six characters is removed: name ab alone gives ' WHERE Name like('%ab%')
            // AND ', which becomes ' WHERE Name like('%ab%')'.
            if (stringBuilder.ToString() == " WHERE ")
                stringBuilder.Clear();
            else
                stringBuilder.Replace(" AND ", "", stringBuilder.Length - 6, 6);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Doubles each single quote, so a value like O'Neil stays inside its quoted literal as
        /// O''Neil.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
