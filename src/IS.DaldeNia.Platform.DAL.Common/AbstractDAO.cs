
/*
 * Base for DAOs that keeps the unit of work passed in and wraps a SQL query into one page.
 */
namespace IS.DaldeNia.Platform.DAL.Common
{
    /// <summary>Базовый DAO</summary>
    public abstract class AbstractDAO
    {
        protected readonly UnitOfWorkBase _unitOfWork;

        protected AbstractDAO(UnitOfWorkBase unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>Страница выборки: сортировка sort, пропустить start строк, взять limit</summary>
        protected string GetPaging(string query, int start, int limit, string sort)
        {
            // Wraps the query as a subquery before ORDER BY, LIMIT and OFFSET; with no sort it
            // orders by the first column. For example, start 40 and limit 20 return rows 41 to 60.
            return "SELECT * FROM (" + query + ") paged ORDER BY " + (string.IsNullOrWhiteSpace(sort) ? "1" : sort)
                + " LIMIT " + limit + " OFFSET " + start;
        }
    }
}
