/*
 * Declares SurrenderedGrz queries: a check for an existing record with the same serie and number,
 * and a listing by write-off act id.
 */
using System.Collections.Generic;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Filters;

namespace IS.DaldeNia.DAL.SpecialDocument.Interface
{
    public interface ISurrenderedGrzDAO
    {
        bool ContainsSameSerieNumber(SurrenderedGrz newGrz);

        List<SurrenderedGrz> GetByWriteOffAct(long writeOffAct_Id);
    }
}
