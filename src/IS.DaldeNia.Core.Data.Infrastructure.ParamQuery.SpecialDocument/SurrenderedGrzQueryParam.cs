using System;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.Core.Data.Infrastructure.ParamQuery.SpecialDocument
{
    /// <summary>Сданные ГРЗ: IsAdd - только не списанные, сданные не позднее WriteOffDate</summary>
    public class SurrenderedGrzQueryParam : BaseQueryParam
    {
        public bool? IsAdd { get; set; }

        public DateTime? WriteOffDate { get; set; }
    }
}
