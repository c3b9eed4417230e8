// Stand-in for the maker's framework GALREVAN.Framework.Common and .Business, which can't be had:
// paging, the property copier and the user of a request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GALREVAN.Framework.Common
{
    public class PaginationRequest
    {
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }

    public class Pagination<T>
    {
        public List<T> Content { get; set; }
        public int TotalRecords { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }

    public static class PaginationExtensions
    {
        public static Pagination<T> ToPagination<T>(this IQueryable<T> source, PaginationRequest request) =>
            source.ToPagination(request, x => x);

        // One page of the source, each item turned into what the caller shows.
        public static Pagination<TResult> ToPagination<T, TResult>(this IQueryable<T> source, PaginationRequest request, Func<T, TResult> select) => new Pagination<TResult>
        {
            TotalRecords = source.Count(),
            Content = source.Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize).AsEnumerable().Select(select).ToList(),
            CurrentPage = request.CurrentPage,
            PageSize = request.PageSize,
        };
    }

    public static class AutoMapperUtils
    {
        public static TDest AutoMap<TSource, TDest>(TSource source) =>
            JsonSerializer.Deserialize<TDest>(JsonSerializer.Serialize(source));
    }
}

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public Guid ApplicationId { get; set; }
    }
}
