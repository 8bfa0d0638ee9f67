/*
 * Reads special-production requests together with their inspector and inspectorate, their status
 * history with status types and inspectors, their blocks with subtypes, and their receipt waybill.
 * Requests can be listed, optionally limited to one inspectorate, or found by waybill id. The next
 * request number is generated from the numbers already stored.
 */
namespace IS.DaldeNia.DAL.SpecialDocument
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data;
    using IS.DaldeNia.DAL.SpecialDocument.Interface;
    using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
    using IS.DaldeNia.Platform.DAL.Common;

    public class SpecialProductionRequestDAO
        : AbstractDAO<SpecialProductionRequest>, ISpecialProductionRequestDAO
    {
        protected string errorMessage
        {
            get
            {
                return "Ошибка получения данных по заявке на спецпродукцию:";
            }
        }

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="context">Контекст</param>
        public SpecialProductionRequestDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>Шаблон выборки для получения списка</summary>
        protected override IQueryable<SpecialProductionRequest> DbSetView
        {
            get
            {
                // Every read through DbSetView loads these related entities eagerly; GetNewNumber
                // reads DbSet instead and skips them.
                return base.DbSetView.Include(x => x.Inspector.Inspectorate)
                    .Include(x => x.SpecialProductionRequestStatus.Select(y => y.SpecialProductionRequestStatusType))
                    .Include(x => x.SpecialProductionRequestStatus.Select(y => y.Inspector))
                    .Include(x => x.SpecialProductionRequestBlocks.Select(y => y.Subtype))
                    .Include(x => x.InspectorateReceiptInvoiceWaybill);
            }
        }

        /// <summary>
        /// The try covers only building the query. Because the query runs when it is enumerated,
        /// errors raised by the database are not wrapped with errorMessage here.
        /// </summary>
        protected override IQueryable<SpecialProductionRequest> GetAllQueryMain(BaseQueryParam param)
        {
            try
            {
                IQueryable<SpecialProductionRequest> queryResult = this.DbSetView;

                // Without an inspectorate id in the parameter, every request is returned.
                if (param.inspectorate_Id.HasValue)
                {
                    queryResult = queryResult.Where(x => x.Inspector.Inspectorate_Id == param.inspectorate_Id);
                }

                return queryResult;
            }
            catch (Exception e)
            {
                throw new Exception(this.errorMessage, e);
            }
        }

        /// <summary>
        /// A null inspectorateId returns all requests instead of none.
        /// </summary>
        public List<SpecialProductionRequest> GetByInspectorateId(long? inspectorateId)
        {
            List<SpecialProductionRequest> listRequest = new List<SpecialProductionRequest>();

            if (inspectorateId.HasValue)
            {
                listRequest = this.DbSetView
                    .Where(x => x.Inspector.Inspectorate_Id == inspectorateId.Value)
                    .ToList();
            }
            else
            {
                listRequest = this.DbSetView.ToList();
            }

            return listRequest;
        }

        /// <summary>
        /// Reads every stored Number, skips values that do not parse as long, and returns the
        /// largest plus one. The seeded 0 makes an empty table yield "1". Example: numbers "5",
        /// "12" and "A7" give a maximum of 12, so the result is "13".
        /// </summary>
        public string GetNewNumber()
        {
            List<string> numbers = this.DbSet.Select(x => x.Number).ToList();

            List<long> listNumbers = new List<long>();
            listNumbers.Add(0);
            foreach (string number in numbers)
            {
                long parsedNumber;
                if (long.TryParse(number, out parsedNumber))
                {
                    listNumbers.Add(parsedNumber);
                }
            }

            long maxId = listNumbers.Max();
            maxId++;

            return maxId.ToString();
        }

        public SpecialProductionRequest GetByInspectorateReceiptWayBillId(long inspectorateReceiptWayBill_Id)
        {
            // Returns null when no request refers to the waybill, and the first match when several
            // do.
            return this.DbSetView.Where(x => x.InspectorateReceiptInvoiceWaybill.Id == inspectorateReceiptWayBill_Id)
                .FirstOrDefault();
        }
    }
}
