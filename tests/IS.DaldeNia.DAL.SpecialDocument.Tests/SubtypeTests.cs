/*
 * Checks the subtype DAO: how loaded subtypes are cached in static lists, which queries skip
 * subtypes not allowed for issue, lookups by fixed ids, and finding the subtype behind an
 * operation's forms. Rows are seeded through Build helpers, except that the operation test inserts
 * its operation rows with raw SQL.
 */
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    public class SubtypeTests : DbTest
    {
        [Fact]
        public void LoadCachesSubtypesForGetFromListAndGet()
        {
            var type = Build.Save(new SpecialDocumentType { Name = "Свидетельство" });
            var b = Build.Subtype("Б", type: type);
            var a = Build.Subtype("А", type: type);
            // Forbidden subtype: it shows up in the static block list but not in Get.
            Build.Subtype("В", allowed: false, type: type);

            // Load fills static state, so afterwards the static GetFromList and
            // SpecialDocumentBlock._list answer without this DAO, and Get works over Uow.
            new SubtypeDAO(Fresh()).Load();

            Assert.Equal("Б", SubtypeDAO.GetFromList(b.Id).Name);
            // Get returns only allowed subtypes, in the order А, Б even though Б was created
            // first.
            Assert.Equal(new[] { "А", "Б" }, new SubtypeDAO(Uow).Get(type.Id).Select(x => x.Name));
            Assert.Equal(new[] { "А", "Б", "В" }, SpecialDocumentBlock._list.Select(x => x.Name));
        }

        [Fact]
        public void AllowedIssueQueriesSkipForbiddenSubtypes()
        {
            var certificate = Build.Save(new SpecialDocumentType { Name = "Свидетельство" });
            var plate = Build.Save(new SpecialDocumentType { Name = "Знак" });
            Build.Subtype("Я", allowed: false, type: certificate);
            Build.Subtype("Б", type: certificate);
            Build.Subtype("А", type: plate);
            var dao = new SubtypeDAO(Fresh());

            // Я is forbidden, so the first allowed certificate subtype is Б; an unknown type such
            // as 999 gives null.
            Assert.Equal("Б", dao.GetFirstIsAllowIssue(certificate.Id).Name);
            Assert.Null(dao.GetFirstIsAllowIssue(999));
            // GetAllAllowedIssue spans both types and leaves out Я, while GetTypeCertificate
            // returns both certificate subtypes, Я included, and not the plate's А.
            Assert.Equal(new[] { "А", "Б" }, dao.GetAllAllowedIssue().Select(x => x.Name));
            Assert.Equal(new[] { "Я", "Б" }, dao.GetTypeCertificate().OrderBy(x => x.Id).Select(x => x.Name));
            Assert.Equal(new[] { "А" }, dao.GetByDocumentTypeId(plate.Id).Select(x => x.Name));
        }

        [Fact]
        public void GetTypesForGivenToOrganizationTakesSubtypes35And38()
        {
            // Ids are set explicitly, and 36 is created to show that it is left out.
            Build.Subtype("35", id: 35);
            Build.Subtype("36", id: 36);
            Build.Subtype("38", id: 38);

            Assert.Equal(new long[] { 35, 38 }, new SubtypeDAO(Fresh()).GetTypesForGivenToOrganization().Select(x => x.Id).OrderBy(x => x));
        }

        [Fact]
        public void GetSubtypeForOperationReadsTheFormsOfTheOperation()
        {
            var subtype = Build.Subtype("А");
            var block = Build.Block(subtype, "АА", 1, 3);
            var document = block.SpecialDocument.First();
            // Two operations share a date, but only operation 1 gets a linked form, so operation 2
            // yields null.
            Uow.ExecuteQuery<long>("INSERT INTO OperationSet (Id, OperationDate) VALUES (1, {0}), (2, {0}) RETURNING Id", Build.Day);
            Uow.ExecuteQuery<long>("INSERT INTO OperationSpecialDocumentSet (Operation_Id, SpecialDocument_Id) VALUES (1, {0}) RETURNING Id", document.Id);

            var dao = new SubtypeDAO(Fresh());
            Assert.Equal(subtype.Id, dao.GetSubtypeForOperation(1));
            Assert.Null(dao.GetSubtypeForOperation(2));
        }
    }
}
