/*
 * Checks add, read by id, list and delete for three reference dictionaries. Every read goes
 * through a Fresh unit of work, so it sees committed rows rather than entities tracked by the
 * writer.
 */
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>The reference dictionaries through the generic AbstractDAO members.</summary>
    public class DictionaryTests : DbTest
    {
        [Fact]
        public void WriteOffTypeAddGetAllAndDelete()
        {
            var dao = new WriteOffTypeDAO(Uow);
            var added = dao.Add(new WriteOffType { Name = "Хищение" });
            Uow.SaveChanges();

            var read = new WriteOffTypeDAO(Fresh());
            Assert.Equal("Хищение", read.GetById(added.Id).Name);
            // The reference rows hold three write-off types, so the list in id order is those
            // three followed by the added one.
            Assert.Equal(new[] { "Утрата", "Порча", "Возврат", "Хищение" }, read.GetAll().OrderBy(x => x.Id).Select(x => x.Name));

            dao.DeleteAndCommit(added.Id);
            Assert.Null(new WriteOffTypeDAO(Fresh()).GetById(added.Id));
        }

        [Fact]
        public void SpecialDocumentTypeAddGetAllAndDeleteEntity()
        {
            var dao = new SpecialDocumentTypeDAO(Uow);
            var added = dao.Add(new SpecialDocumentType { Name = "Свидетельство" });
            Uow.SaveChanges();

            Assert.Equal("Свидетельство", new SpecialDocumentTypeDAO(Fresh()).GetById(added.Id).Name);
            // Single holds because the reference rows contain no document types; the same goes for
            // request status types below.
            Assert.Single(new SpecialDocumentTypeDAO(Fresh()).GetAll());

            // Deletes by entity here, while the other two tests delete by id.
            dao.DeleteAndCommit(added);
            Assert.Empty(new SpecialDocumentTypeDAO(Fresh()).GetAll());
        }

        [Fact]
        public void SpecialProductionRequestStatusTypeAddGetAllAndDelete()
        {
            var dao = new SpecialProductionRequestStatusTypeDAO(Uow);
            var added = dao.Add(new SpecialProductionRequestStatusType { Name = "Новая" });
            Uow.SaveChanges();

            Assert.Equal("Новая", new SpecialProductionRequestStatusTypeDAO(Fresh()).GetById(added.Id).Name);
            Assert.Single(new SpecialProductionRequestStatusTypeDAO(Fresh()).GetAll());

            dao.DeleteAndCommit(added.Id);
            Assert.Empty(new SpecialProductionRequestStatusTypeDAO(Fresh()).GetAll());
        }
    }
}
