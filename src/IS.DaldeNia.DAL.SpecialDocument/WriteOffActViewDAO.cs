/*
 * Register reader for the vwWriteOffAct view, supplying AbstractRegisterDAO with the log register
 * name, the view name and the sort column. Get widens the dates through DateHelper, writes a
 * selection log entry, then runs a parameterised SQL query over the view. Deletion is handed to
 * WriteOffActDAO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
using IS.DaldeNia.Platform.Core.Data.Consts;
using IS.DaldeNia.Platform.Core.Data.Exceptions;
using IS.DaldeNia.Platform.Core.Extentions.Sql;
using IS.DaldeNia.Platform.Core.Utils;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Utils.Sort;

namespace IS.DaldeNia.DAL.SpecialDocument
{
    public class WriteOffActViewDAO : AbstractRegisterDAO<WriteOffActView>
    {
        public WriteOffActViewDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        protected override string registerName
        {
            get
            {
                return LogReportConsts.WriteOffActMain;
            }
        }

        protected override string viewName
        {
            get
            {
                return "vwWriteOffAct";
            }
        }

        protected override string orderBy
        {
            get
            {
               return "Number";
            }
        }

        /// <summary>
        /// Delegates to WriteOffActDAO on the same unit of work, so its last-act check, transaction
        /// and error wrapping apply here too.
        /// </summary>
        public override void DeleteAndCommit(long id)
        {
            new WriteOffActDAO(_unitOfWork).DeleteAndCommit(id);
        }

        public override List<WriteOffActView> Get(Inspectorate inspectorate, DateTime? startDate, DateTime? endDate)
        {
            startDate = DateHelper.StartOfDay(startDate);
            endDate = DateHelper.EndOfDay(endDate);

            // The log text shows the inspectorate id, or Все when none is given, followed by both
            // dates formatted as dd.MM.yyyy.
            if (!string.IsNullOrEmpty(registerName))
                LogSelectDAO.WriteLog(registerName,
                    string.Format("Инспекция: {0}, c {1:dd.MM.yyyy} по {2:dd.MM.yyyy}",
                                  inspectorate != null ? inspectorate.Id.ToString() : "Все", startDate, endDate));

            // ISNULL makes a null argument compare a column with itself. A null inspectorate
            // therefore spans all inspectorates, and a null bound leaves that end of the date
            // range open. Only the three values are parameters; viewName and orderBy are
            // concatenated into the SQL text.
            return _unitOfWork.ExecuteQuery<WriteOffActView>("SELECT * FROM " + viewName + " WHERE Inspectorate_Id = ISNULL({0}, Inspectorate_Id) " +
                                                                "AND OperationDate BETWEEN ISNULL({1}, OperationDate) AND ISNULL({2}, OperationDate) " +
                                                                "ORDER BY " + orderBy, inspectorate != null ? (long?) inspectorate.Id : null, startDate, endDate).ToList();
        }
    }
}
