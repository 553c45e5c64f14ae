/*
 * Supplies the helpers the data layer relies on: a page-plus-count result with an async paging
 * extension for EF Core queries, name-based parsing of status text, enum-to-number casts and two
 * exception types.
 */
using System.Linq.Expressions;
using DALTATO.ExtensionMethods.Paging;
using Microsoft.EntityFrameworkCore;
using Models.Shared;
using Models.Workflow;

namespace DALTATO.ExtensionMethods.Paging
{
    public class PagingResult<T> { public List<T> Records { get; set; } public int TotalCount { get; set; } }
}

namespace DALTATO.ExtensionMethods.PagingIQueryable
{
    public static class PagingIQueryableExtensions
    {
        /// <summary>Orders by the key, counts, then skips to the page (numbered from 1) and takes it.</summary>
        public static async Task<PagingResult<T>> ApplyPagingAsync<T, TKey>(this IQueryable<T> query, PagingModel paging, Expression<Func<T, TKey>> key)
        {
            // Ordering first keeps Skip and Take deterministic. The count covers every filtered
            // row, so page 2 of size 2 over 3 rows skips 2, takes row 3 and still reports 3.
            var ordered = query.OrderBy(key);
            return new PagingResult<T>
            {
                TotalCount = await ordered.CountAsync(),
                Records = await ordered.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize).ToListAsync()
            };
        }
    }
}

namespace DALTATO.ExtensionMethods.StringExtensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on any text that names no member.
        /// </summary>
        public static RequestStatusType GetRequestStatusType(this string status) => Enum.Parse<RequestStatusType>(status);
    }
}

namespace SharedKernel._HelperServices.SourceServices
{
    public static class EnumExtensions
    {
        public static int ToMenuIdentifier(this SubSubSystems subSubSystem) => (int)subSubSystem;
        public static byte ToByte(this RequestAssociationStatusTypes status) => (byte)status;
    }
}

namespace SST.Exceptions
{
    public class CustomException(string message) : Exception(message);
    public class ConflictException(string message) : Exception(message);
}
