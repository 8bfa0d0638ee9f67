/*
 * Filters and sorts in-memory lists by property paths given as strings, resolving a dotted path
 * such as "Subtype.Name" one segment at a time by reflection. WhereDynamic applies one filter for
 * each non-blank search value, each narrowing the previous result. OrderDynamic checks the
 * requested sort against the element type and falls back to the default sort, or else to the input
 * order. Matches judges a single value by the column's type tag. IsProperty and GetValue walk the
 * same path, the first over declared types and the second over runtime objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery
{
    /// <summary>Фильтр и сортировка списка по именам свойств, пришедшим из таблиц интерфейса</summary>
    public static class ParamQueryExtensions
    {
        /// <summary>Фильтр: searchByType[поле] = "string" (вхождение), "number" (равенство) или "date" (тот же день)</summary>
        public static List<T> WhereDynamic<T>(this IEnumerable<T> list, IDictionary<string, SearchItem> searchBy, IDictionary<string, string> searchByType)
        {
            // The source is materialised once, so with no usable search the caller gets a full
            // copy of the input.
            var result = list.ToList();
            foreach (var search in searchBy ?? new Dictionary<string, SearchItem>())
            {
                // A null or blank search value is skipped, so an empty filter box drops no rows.
                if (string.IsNullOrWhiteSpace(search.Value?.Value))
                {
                    continue;
                }

                string type = null;
                // type stays null when the field has no tag or searchByType is null, which selects
                // the substring match.
                searchByType?.TryGetValue(search.Key, out type);
                // Each pass keeps only the rows matching this field, so fields combine as AND. A
                // path that doesn't resolve gives null values and removes every row.
                result = result.Where(x => Matches(GetValue(x, search.Key), search.Value.Value, type)).ToList();
            }

            return result;
        }

        /// <summary>Сортировка "Поле ASC|DESC"; по неизвестному полю - сортировка по умолчанию</summary>
        public static List<T> OrderDynamic<T>(this IEnumerable<T> list, string sortBy, string defaultSortBy)
        {
            // sortBy, such as "Serie DESC", is used only if its first word resolves to a property
            // path of T; otherwise defaultSortBy is tried, and if that fails too the list keeps
            // its order.
            var sort = IsProperty(typeof(T), sortBy) ? sortBy : defaultSortBy;
            if (!IsProperty(typeof(T), sort))
            {
                return list.ToList();
            }

            var parts = sort.Trim().Split(' ');
            // Only a second word equal to DESC in any case reverses the order, so "Number" and
            // "Number asc" both sort ascending.
            var descending = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
            return (descending
                ? list.OrderByDescending(x => GetValue(x, parts[0]))
                : list.OrderBy(x => GetValue(x, parts[0]))).ToList();
        }

        private static bool Matches(object value, string search, string type)
        {
            // A null value, from a null property or an unresolved path, never matches, whatever
            // the type tag.
            if (value == null)
            {
                return false;
            }

            switch (type)
            {
                case "date":
                    // The search is parsed with the invariant culture and compared by calendar
                    // day, so a date without a time matches any time that day. Unparsable text
                    // matches nothing, and the cast throws if the property is not a DateTime.
                    return DateTime.TryParse(search, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        && ((DateTime)value).Date == date.Date;
                case "number":
                    // The value is converted to decimal and compared exactly, so a search of
                    // "12.5" matches Price 12.5m, while unparsable text matches nothing.
                    return decimal.TryParse(search, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)
                        && Convert.ToDecimal(value, CultureInfo.InvariantCulture) == number;
                default:
                    // Case-insensitive substring of ToString(), so a search of "7" matches Serie
                    // "77АБ" and Number 1075 alike.
                    return value.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        private static bool IsProperty(Type type, string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return false;
            }

            // Only the first word is a path. Each segment is looked up on the previous segment's
            // declared type, and an unknown segment turns type to null and keeps it null.
            foreach (var name in sort.Trim().Split(' ')[0].Split('.'))
            {
                type = type?.GetProperty(name)?.PropertyType;
            }

            return type != null;
        }

        private static object GetValue(object item, string path)
        {
            foreach (var name in path.Split('.'))
            {
                // The runtime type of each object is used, and a null at any step stays null to
                // the end.
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }

            return item;
        }
    }
}
