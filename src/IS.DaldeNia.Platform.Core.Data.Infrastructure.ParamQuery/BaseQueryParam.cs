
/*
 * Base of query parameters; a null inspectorate_Id means no inspectorate is given.
 */
namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>Параметры выборки списка</summary>
    public class BaseQueryParam
    {
        public long? inspectorate_Id { get; set; }
    }
}
