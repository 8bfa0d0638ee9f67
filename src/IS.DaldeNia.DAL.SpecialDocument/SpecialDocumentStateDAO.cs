/*
 * Reads states of special-production documents. One state of a fixed type is loaded through Entity
 * Framework. A document's state history is read through raw SQL over the function
 * fnSpecialDocumentStateHistory, either in full, by page or as a single row. The raw-SQL methods
 * pass their arguments as the values for the {0} and {1} placeholders.
 */
namespace IS.DaldeNia.DAL.SpecialDocument
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using IS.DaldeNia.Core.Data.Domain.SpecialDocument.Views;
    using IS.DaldeNia.DAL.Common;
    using IS.DaldeNia.Platform.Core.Data;
    using IS.DaldeNia.Platform.DAL.Common;

    /// <summary>DAO для состояний документов спецпродукции</summary>
    public class SpecialDocumentStateDAO : SpecialDocumentStatePlatformDAO
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="SpecialDocumentStateDAO"/> class.</summary>
        /// <param name="context">Контекст</param>
        public SpecialDocumentStateDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Loads the state with type id 4 for the given document, together with its inspector and
        /// that inspector's inspectorate. As with SingleOrDefault, it returns null when there is
        /// none and throws when more than one matches.
        /// </summary>
        public SpecialDocumentState GetGaveState(long idSpecialDocument)
        {
            var state =
                this.DbSet.Include(x => x.Inspector.Inspectorate)
                    .SingleOrDefault(x => x.SpecialDocument.Id == idSpecialDocument && x.SpecialDocumentStateType_Id == 4);

            return state;
        }

        public List<SpecialDocumentStateHistoryView> GetHistory(long Id)
        {
            return
                this._unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                    "SELECT * FROM fnSpecialDocumentStateHistory({0})",
                    Id).ToList();
        }

        public List<SpecialDocumentStateHistoryView> GetHistoryWithPaging(long Id, int page, int limit, string sort, string search)
        {
            string queryString = "SELECT * FROM fnSpecialDocumentStateHistory({0})";

            if (!string.IsNullOrWhiteSpace(search))
            {
                // search is appended as raw SQL directly after (1 = 1), so it must begin with a
                // connector such as AND. A null, empty or blank search leaves the history
                // unfiltered before paging.
                queryString += "WHERE (1 = 1)" + search;
            }

            return
                this._unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                    GetPaging(queryString, page, limit, sort),
                    Id).ToList();
        }

        public SpecialDocumentStateHistoryView GetByIdHistory(long Id, long state_Id)
        {
            // Single throws unless exactly one history row of the document has the given state_Id.
            var state =
                this._unitOfWork.ExecuteQuery<SpecialDocumentStateHistoryView>(
                    "SELECT * FROM fnSpecialDocumentStateHistory({0}) WHERE Id = {1}",
                    Id, state_Id).Single();
            return state;
        }

        #endregion
    }
}
