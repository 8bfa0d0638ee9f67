/*
 * Deletes special document states, whether or not they have been saved yet. Reads a document's
 * CurrentState, CurrentStateByChangedate and ReturnStates through the document entity found by id.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.Core.Data;

namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>DAO состояний документов спецпродукции</summary>
    public class SpecialDocumentStatePlatformDAO : AbstractDAO<SpecialDocumentState>
    {
        public SpecialDocumentStatePlatformDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>Удаление состояния, ещё не сохранённого или сохранённого</summary>
        public void DeleteFromLocal(SpecialDocumentState state)
        {
            // An Id of 0 means the state was never saved, so it is taken out of the set's local
            // collection rather than passed to DbSet.Remove.
            if (state.Id != 0)
            {
                DbSet.Remove(state);
            }
            else
            {
                DbSet.Local.Remove(state);
            }
        }

        public SpecialDocumentState GetActiveState(long specialDocument_Id)
        {
            return GetDocument(specialDocument_Id).CurrentState;
        }

        public SpecialDocumentState GetActiveStateByChangedate(long specialDocument_Id)
        {
            return GetDocument(specialDocument_Id).CurrentStateByChangedate;
        }

        public List<SpecialDocumentState> GetReturnStates(long specialDocument_Id)
        {
            return GetDocument(specialDocument_Id).ReturnStates;
        }

        /// <summary>
        /// Find checks entities already tracked before querying and gives null for an unknown id.
        /// The three getters above then throw a NullReferenceException.
        /// </summary>
        private Core.Data.SpecialDocument GetDocument(long id)
        {
            return _unitOfWork.DbSet<Core.Data.SpecialDocument>().Find(id);
        }
    }
}
