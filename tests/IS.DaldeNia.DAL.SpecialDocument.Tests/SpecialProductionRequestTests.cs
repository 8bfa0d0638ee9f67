/*
 * Exercises the DAOs for special production requests, their blocks and their statuses against a
 * test database. The constructor saves two inspectors, in inspectorates 5 and 6, and one waybill.
 * Requests() then adds the three requests most tests share. Each test seeds rows through
 * Build.Save and reads them through a DAO built over Fresh(). Number lists are compared as sorted,
 * comma-joined strings, so the order in which a query returns rows does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Requests: r1 ("9", inspectorate a), r2 ("x12", b), r3 ("10", a, answered by waybill w).</summary>
    public class SpecialProductionRequestTests : DbTest
    {
        /// <summary>
        /// _a and _b sit in different inspectorates, so an inspectorate filter splits requests 9
        /// and 10 from x12.
        /// </summary>
        private readonly Inspector _a, _b;
        private readonly InspectorateReceiptInvoiceWaybill _w;

        public SpecialProductionRequestTests()
        {
            _a = Build.Inspector(Build.Inspectorate(5));
            _b = Build.Inspector(Build.Inspectorate(6));
            // The waybill is saved before any request refers to it, and only request "10" links to
            // it.
            _w = Build.Save(new InspectorateReceiptInvoiceWaybill { Number = "1", OperationDate = Build.Day, Inspector = _a });
        }

        /// <summary>
        /// Each call saves three new rows, so a test calls it at most once; r[0], r[1] and r[2] are
        /// the summary's r1, r2 and r3.
        /// </summary>
        private SpecialProductionRequest[] Requests() => new[] {
            Build.Save(new SpecialProductionRequest { Number = "9", Inspector = _a }),
            Build.Save(new SpecialProductionRequest { Number = "x12", Inspector = _b }),
            Build.Save(new SpecialProductionRequest { Number = "10", Inspector = _a, InspectorateReceiptInvoiceWaybill = _w }) };

        /// <summary>
        /// Strings sort character by character, so "10" comes before "9"; that is why the expected
        /// value reads "10,9,x12".
        /// </summary>
        private static string Numbers(IEnumerable<SpecialProductionRequest> list) => string.Join(",", list.Select(x => x.Number).OrderBy(x => x));

        [Fact]
        public void RequestsOfAllOrOneInspectorateAndByWaybill()
        {
            var r = Requests();
            var dao = new SpecialProductionRequestDAO(Fresh());
            // An empty BaseQueryParam returns all three requests, and setting inspectorate_Id to
            // _a's inspectorate leaves 9 and 10.
            Assert.Equal("10,9,x12", Numbers(dao.GetAll(new BaseQueryParam())));
            Assert.Equal("10,9", Numbers(dao.GetAll(new BaseQueryParam { inspectorate_Id = _a.Inspectorate_Id })));
            // A null inspectorate id applies no filter, with the same result as the empty param.
            Assert.Equal("10,9,x12", Numbers(dao.GetByInspectorateId(null)));
            Assert.Equal("x12", Numbers(dao.GetByInspectorateId(_b.Inspectorate_Id)));
            // The lookup by waybill finds r[2], the only linked request; an unknown id such as 99
            // gives null instead of throwing.
            Assert.Equal(r[2].Id, dao.GetByInspectorateReceiptWayBillId(_w.Id).Id);
            Assert.Null(dao.GetByInspectorateReceiptWayBillId(99));
        }

        [Fact]
        public void GetNewNumberIgnoresNotNumericNumbers()
        {
            // With no rows the next number is 1. After Requests() the numeric numbers are 9 and
            // 10, so the next is 11, and "x12" is not counted.
            Assert.Equal("1", new SpecialProductionRequestDAO(Fresh()).GetNewNumber());
            Requests();
            Assert.Equal("11", new SpecialProductionRequestDAO(Fresh()).GetNewNumber());
        }

        [Fact]
        public void BlocksStoredReplacedByActualLessDeletedAndByRequest()
        {
            var r = Requests();
            // Four blocks are saved: b[0], b[1] and b[2] belong to r[0], and b[3] belongs to r[1].
            var b = new[] { r[0], r[0], r[0], r[1] }.Select(x => Build.Save(new SpecialProductionRequestBlock { SpecialProductionRequest = x })).ToList();
            // An unsaved object carrying b[1]'s Id, representing the edited version of that block.
            var actual = new SpecialProductionRequestBlock { Id = b[1].Id };
            var dao = new SpecialProductionRequestBlockDAO(Fresh());

            // For r[0], the stored b[0..2] are merged with the lists: b[1] is swapped for the
            // in-memory object, b[2] is dropped as deleted, and the new block with Id 0 is
            // appended, giving b[0], b[1], 0.
            var blocks = dao.GetAll(new SpecialProductionRequestBlockQueryParam
            {
                SpecialProductionRequest_Id = r[0].Id,
                ActualSpecialProductionRequestBlocks = new List<SpecialProductionRequestBlock> { actual, new SpecialProductionRequestBlock() },
                DeletedSpecialProductionRequestBlocks = new List<long> { b[2].Id },
            });
            Assert.Equal(new[] { b[0].Id, b[1].Id, 0 }, blocks.Select(x => x.Id));
            // The very object passed in is returned, not an equal copy loaded from storage.
            Assert.Same(actual, blocks[1]);

            // The block DAO rejects a plain BaseQueryParam; the thrown Exception's inner message
            // names the query-param type it expects.
            var e = Assert.Throws<Exception>(() => dao.GetAll(new BaseQueryParam()));
            Assert.Contains(nameof(SpecialProductionRequestBlockQueryParam), e.InnerException.Message);
            Assert.Equal(new[] { b[3].Id }, dao.GetByRequest(r[1]).Select(x => x.Id));
        }

        [Fact]
        public void StatusesByIdByRequestAndLast()
        {
            var r = Requests();
            // Offsets 1, 0, 2 and 5 give change dates of day+1, day, day+2 and day+5; d / 5 maps
            // the first three to r[0] and offset 5 to r[1].
            var s = new[] { 1, 0, 2, 5 }.Select(d => Build.Save(new SpecialProductionRequestStatus
                { ChangeDate = Build.Day.AddDays(d), SpecialProductionRequest = r[d / 5] })).ToList();

            var dao = new SpecialProductionRequestStatusDAO(Fresh());
            Assert.Equal(Build.Day.AddDays(1), dao.GetById(s[0].Id).ChangeDate);
            // Returns r[0]'s three statuses in no fixed order, hence the sort.
            Assert.Equal(new[] { s[0].Id, s[1].Id, s[2].Id }, dao.GetBySpecialProductionRequest(r[0].Id).Select(x => x.Id).OrderBy(x => x));
            // Ordered by change date ascending: s[1] (day), s[0] (day+1), s[2] (day+2).
            Assert.Equal(new[] { s[1].Id, s[0].Id, s[2].Id }, dao.GetStatusByRequestId(r[0].Id).Select(x => x.Id));
            Assert.Equal(s[2].Id, dao.GetLastStatusByRequestId(r[0].Id).Id);
            // r[2] has no statuses, and the call throws InvalidOperationException instead of
            // returning null.
            Assert.Throws<InvalidOperationException>(() => dao.GetLastStatusByRequestId(r[2].Id));
        }
    }
}
