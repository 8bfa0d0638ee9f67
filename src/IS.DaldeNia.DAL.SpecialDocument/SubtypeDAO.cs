/*
 * Data access for subtypes. Load fills a static in-memory list, sorted by name, that is shared
 * with SpecialDocumentBlock; GetFromList and Get read only that list. The other methods query the
 * database on each call, either directly or through AllowedIssueSubtypes, which filters to
 * subtypes allowed for issue.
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
    public class SubtypeDAO: AbstractDAO<Subtype>
    {
        public SubtypeDAO(UnitOfWorkBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Загрузка справочника на старте приложения 
        /// </summary>
        public void Load()
        {
            // Loads every subtype with its document type. The same list object is stored in
            // SpecialDocumentBlock._list and in _list, so both refer to one cached reference.
            SpecialDocumentBlock._list = DbSet.Include(x => x.SpecialDocumentType).OrderBy(x => x.Name).ToList();
            _list = SpecialDocumentBlock._list;
        }

        public static Subtype GetFromList(long subtype_Id)
        {
            // Single throws when the cached list holds no subtype with this id, or more than one.
            return _list.Where(x => x.Id == subtype_Id).Single();
        }

        /// <summary>
        /// Выборка согласно типу СИ в блоке
        /// </summary>
        public List<Subtype> Get(long specialDocumentTypeId)
        {
            // Filters the cached list rather than the database, so subtypes added after Load are
            // not returned until Load runs again.
            return _list.Where(x => x.IsAllowedIssue).Where(x => x.SpecialDocumentType.Id == specialDocumentTypeId).ToList();
        }

        private IQueryable<Subtype> AllowedIssueSubtypes()
        {
            // Stays an IQueryable, so the filters and sorting added by the callers below run in
            // the database.
            return DbSetView
                            .Where(x => x.IsAllowedIssue);
        }



        public Subtype GetFirstIsAllowIssue(long specialDocumentTypeId)
        {
            // Returns null when the type has no subtype allowed for issue. With no ordering, which
            // match comes back when there are several is not fixed.
            return AllowedIssueSubtypes()
                .Where(x => x.SpecialDocumentType.Id == specialDocumentTypeId)
                .FirstOrDefault();
        }

        public List<Subtype> GetAllAllowedIssue()
        {
            return AllowedIssueSubtypes()
                .OrderBy(x => x.Name)
                .ToList();
        }
        /// <summary>
        /// Выбор материалов для свидетельств
        /// </summary>
        public List<Subtype> GetTypeCertificate()
        {
            // Does not check IsAllowedIssue, so every subtype of the certificate type is returned.
            return DbSetView
                .Where(x => x.SpecialDocumentType.Id == PlatformSpecialDocumentTypeConsts.Certificate)
                .ToList();
        }

        /// <summary>
        /// Выборка материала, по которому принята заявка на оказание услуг
        /// </summary>
        public Nullable<long> GetSubtypeForOperation(long operation_id)
        {
            // The inner joins run from the operation to its linked documents, then to each
            // document's block, then to that block's subtype. The numeric id is formatted straight
            // into the query text.
            string query = String.Format(@"SELECT   SubtypeSet.Id
                              FROM         OperationSet INNER JOIN
                              OperationSpecialDocumentSet ON OperationSet.Id = OperationSpecialDocumentSet.Operation_Id INNER JOIN
                              SpecialDocumentSet ON OperationSpecialDocumentSet.SpecialDocument_Id = SpecialDocumentSet.Id INNER JOIN
                              SpecialDocumentBlockSet ON SpecialDocumentSet.SpecialDocumentBlock_Id = SpecialDocumentBlockSet.Id INNER JOIN
                              SubtypeSet ON SpecialDocumentBlockSet.Subtype_Id = SubtypeSet.Id WHERE OperationSet.Id = {0}"
                                         , operation_id);
            // Returns null when the operation has no linked documents. When several are linked,
            // only the first row's subtype id is returned.
            return _unitOfWork.ExecuteQuery<Nullable<long>>(query, operation_id).FirstOrDefault();
        }

        public List<Subtype> GetTypesForGivenToOrganization()
        {
            return DbSetView.Where(x=>x.Id==38 || x.Id==35).ToList();
        }

		public List<Subtype> GetByDocumentTypeId(long id)
		{
			// Unlike Get, this filters the database by the foreign-key column and does not use the
			// cached list.
			return DbSetView.Where(x=> x.SpecialDocumentType_Id == id && x.IsAllowedIssue).ToList();
		}
    }
}
