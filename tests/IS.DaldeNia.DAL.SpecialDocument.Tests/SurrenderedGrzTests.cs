/*
 * Tests the DAO for surrendered plates and the two DAOs for their write-off acts. The constructor
 * seeds two inspectorates, two acts and three plates. SignInA switches the static Current to _a's
 * inspectorate, after which several reads narrow to that inspectorate, so tests compare results
 * before and after the switch. Because Current is shared by the seeding and the DAOs, the order of
 * SignInA relative to the other calls changes the expected results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using IS.DaldeNia.Platform.DAL.Common;
using Xunit;

namespace IS.DaldeNia.DAL.SpecialDocument.Tests
{
    /// <summary>Plates: p1 (a, AA 1, day-2, op 7), p2 (a, AA 2, day, act, op 7), p3 (b, BB 3, day-1, op 8).</summary>
    public class SurrenderedGrzTests : DbTest
    {
        /// <summary>
        /// Base day; plates and acts are dated by offsets from it.
        /// </summary>
        private static readonly DateTime D = Build.Day;
        private readonly Inspector _a;
        private readonly SurrenderedGrzWriteOffAct _act;
        private readonly long _p1, _p2, _p3;

        public SurrenderedGrzTests()
        {
            _a = Build.Inspector(Build.Inspectorate(5));
            var b = Build.Inspector(Build.Inspectorate(6));
            // Act 3 belongs to _a and is dated D, act 7 belongs to b and is dated D+1; only _p2 is
            // attached to an act.
            _act = Build.Save(new SurrenderedGrzWriteOffAct { Number = 3, WriteOffDate = D, Inspector = _a });
            Build.Save(new SurrenderedGrzWriteOffAct { Number = 7, WriteOffDate = D.AddDays(1), Inspector = b });
            _p1 = Plate("AA", 1, _a, -2, null, 7);
            _p2 = Plate("AA", 2, _a, 0, _act, 7);
            _p3 = Plate("BB", 3, b, -1, null, 8);
        }

        /// <summary>
        /// Saves one plate and returns only its Id; day is an offset from D, and op becomes
        /// Operation_Id.
        /// </summary>
        private long Plate(string serie, int number, Inspector i, int day, SurrenderedGrzWriteOffAct act, long op) => Build.Save(new SurrenderedGrz
            { Serie = serie, Number = number, Inspector = i, SurrenderDate = D.AddDays(day), WriteOffAct = act, Operation_Id = op }).Id;

        private void SignInA()
        {
            // Sets both the id and the code; the reads after this return only _a's plates and
            // acts.
            Current.Inspectorate_Id = _a.Inspectorate_Id;
            Current.InspectorateCode = 5;
        }

        /// <summary>
        /// With sort false every key is 0, and because OrderBy is stable the DAO's own order is
        /// kept; with sort true, Ids go ascending.
        /// </summary>
        private static long[] Ids(IEnumerable<SurrenderedGrz> plates, bool sort = false) =>
            plates.Select(x => x.Id).OrderBy(x => sort ? x : 0).ToArray();

        private static SurrenderedGrzDAO Dao() => new SurrenderedGrzDAO(Fresh());

        [Fact]
        public void GetAllAndGetNotWriteOffNewestFirstInBothViews()
        {
            // Newest surrender date first: p2 (D), p3 (D-1), p1 (D-2). GetNotWriteOff drops p2,
            // which is on an act, and a date keeps plates surrendered on or before it, so D-2
            // leaves only p1.
            Assert.Equal(new[] { _p2, _p3, _p1 }, Ids(Dao().GetAll()));
            Assert.Equal(new[] { _p3, _p1 }, Ids(Dao().GetNotWriteOff()));
            Assert.Equal(new[] { _p1 }, Ids(Dao().GetNotWriteOff(D.AddDays(-2))));
            SignInA();
            // After signing in, only _a's plates p2 and p1 remain.
            Assert.Equal(new[] { _p2, _p1 }, Ids(Dao().GetAll()));
            Assert.Equal(new[] { _p1 }, Ids(Dao().GetNotWriteOff()));
            Assert.Empty(Dao().GetNotWriteOff(D.AddDays(-3)));
        }

        [Fact]
        public void AddWithCheckAndContainsSameSerieNumber()
        {
            var dao = new SurrenderedGrzDAO(Uow);
            // AA 1 already exists, so it is not added again, while AA 9 is; after SaveChanges the
            // numbers are 1, 2, 3 and 9.
            dao.AddWithCheck(new SurrenderedGrz { Serie = "AA", Number = 1, Inspector = _a });
            dao.AddWithCheck(new SurrenderedGrz { Serie = "AA", Number = 9, Inspector = _a });
            Uow.SaveChanges();
            Assert.Equal(new[] { 1, 2, 3, 9 }, Dao().GetAll().Select(x => x.Number.Value).OrderBy(x => x));

            // An unsaved BB 3 matches _p3 and counts as a duplicate, but _p3 is not a duplicate of
            // itself.
            var bb3 = new SurrenderedGrz { Serie = "BB", Number = 3 };
            Assert.True(Dao().ContainsSameSerieNumber(bb3));
            Assert.False(Dao().ContainsSameSerieNumber(Dao().GetById(_p3)));
            SignInA();
            // Once signed in as _a, a BB plate with no number does not make bb3 a duplicate, and
            // b's _p3 no longer counts.
            Build.Save(new SurrenderedGrz { Serie = "BB", Inspector = _a, SurrenderDate = D });
            Assert.False(Dao().ContainsSameSerieNumber(bb3));
            // With the code cleared, adding a BB 3 plate of _a's makes bb3 a duplicate again.
            Current.InspectorateCode = 0;
            Plate("BB", 3, _a, 0, null, 8);
            Assert.True(Dao().ContainsSameSerieNumber(bb3));
        }

        [Fact]
        public void GetByActSerieNumberAndParam()
        {
            var dao = Dao();
            // Both GetByWriteOffAct and Get by act id return the act's only plate, p2.
            Assert.Equal(new[] { _p2 }, Ids(dao.GetByWriteOffAct(_act.Id)));
            Assert.Equal(new[] { _p2 }, Ids(dao.Get(_act.Id)));
            // Matching needs both serie and number; AA 3 does not exist and gives null.
            Assert.Equal(_p1, dao.GetBySerieNumber("AA", 1).Id);
            Assert.Null(dao.GetBySerieNumber("AA", 3));
            Assert.Equal(new[] { _p1, _p2 }, Ids(dao.GetAll(new BaseQueryParam { inspectorate_Id = _a.Inspectorate_Id }), true));
            // IsAdd with WriteOffDate D-1 returns p1 and p3, leaving out p2, which is dated D and
            // on an act; IsAdd false returns all three.
            Assert.Equal(new[] { _p1, _p3 }, Ids(dao.GetAll(new SurrenderedGrzQueryParam { IsAdd = true, WriteOffDate = D.AddDays(-1) }), true));
            Assert.Equal(3, dao.GetAll(new SurrenderedGrzQueryParam { IsAdd = false }).Count);
        }

        [Fact]
        public void RetrieveDocumentsByOperationDeletesOrReturnsPlates()
        {
            // Operation 7 holds p1 and p2. The first retrieve returns p2 and removes p1, and p2
            // stays on the operation; the retrieve with false returns p2 again and clears its
            // Operation_Id, while p3 keeps 8.
            Assert.Equal(new[] { _p1, _p2 }, Ids(Dao().GetStockedByOperation(7), true));
            Assert.Equal(new[] { _p2 }, Ids(Dao().RetrieveDocumentsByOperation(7)));
            Assert.Equal(new[] { _p2 }, Ids(Dao().GetStockedByOperation(7)));
            Assert.Equal(new[] { _p2 }, Ids(Dao().RetrieveDocumentsByOperation(7, false)));
            Assert.Equal(new long?[] { null, 8 }, Dao().GetAll().Select(x => x.Operation_Id));
        }

        [Fact]
        public void ActGetByIdGetAllAndNextNumber()
        {
            var dao = new SurrenderedGrzWriteOffActDAO(Fresh());
            // GetById loads the act's plates; for a missing id the InvalidOperationException comes
            // wrapped in an Exception.
            Assert.Equal(new[] { _p2 }, Ids(dao.GetById(_act.Id).SurrenderedGrz));
            Assert.IsType<InvalidOperationException>(Assert.Throws<Exception>(() => dao.GetById(99)).InnerException);
            // Returns one more than the largest act number: 3 + 1 = 4 for _a, and 1 where no act
            // exists.
            Assert.Equal(4, dao.GetMaxNumberOnInspectorateId(_a.Inspectorate_Id));
            Assert.Equal(1, dao.GetMaxNumberOnInspectorateId(Build.Region.Id));
            // Latest write-off date first: 7 (D+1), then 3 (D).
            Assert.Equal(new[] { 7, 3 }, dao.GetAll().Select(x => x.Number.Value));
            SignInA();
            Assert.Equal(new[] { 3 }, dao.GetAll().Select(x => x.Number.Value));
        }

        [Fact]
        public void ActGetAllWithPagingFiltersSortsAndPages()
        {
            var dao = new SurrenderedGrzWriteOffActWebDAO(Fresh());
            // Sorted by WriteOffDate DESC the order is 7, 3; the second argument 1 leaves only 3,
            // while count still reports both acts.
            var acts = dao.GetAllWithPaging(0, 1, 5, "WriteOffDate DESC", "Id", out var count, null, null);
            Assert.Equal(2, count);
            Assert.Equal(new[] { 3 }, acts.Select(x => x.Number.Value));

            // The search on Number "7", mapped to the column "number", leaves only act 7.
            var search = new Dictionary<string, SearchItem> { ["Number"] = new SearchItem { Value = "7" } };
            acts = dao.GetAllWithPaging(0, 0, 5, null, "Id", out count, search, new Dictionary<string, string> { ["Number"] = "number" });
            Assert.Equal(new[] { 7 }, acts.Select(x => x.Number.Value));

            SignInA();
            // Signed in, asking for _a's inspectorate returns act 3, and asking for the region
            // returns nothing.
            Assert.Equal(3, dao.GetAllWithPaging(_a.Inspectorate_Id, 0, 5, null, "Id", out count, null, null).Single().Number);
            Assert.Empty(dao.GetAllWithPaging(Build.Region.Id, 0, 5, null, "Id", out count, null, null));
        }
    }
}
