/*
 * Pagination arithmetic for a result list. For 25 items, 10 per page and page 3: PageCount is
 * ceil(2.5) = 3, SkipItems is 20, and IsLastPage holds because 3 * 10 = 30 is at least 25.
 */
namespace Application.Common.Models;

public class Pager
{
    public Pager(long totalCount, int itemsPerPage, int currentPage, string? baseUrl = null)
    {
        TotalCount = totalCount;
        ItemsPerPage = itemsPerPage;
        CurrentPage = currentPage;
        BaseUrl = baseUrl;
    }

    public long TotalCount { get; set; }
    public int ItemsPerPage { get; set; }
    public int CurrentPage { get; set; } = 1;
    public string? BaseUrl { get; set; }

    public int PageCount => (int)Math.Ceiling(TotalCount / (double)ItemsPerPage);
    public bool IsFirstPage => CurrentPage <= 1;
    public bool IsLastPage => CurrentPage * ItemsPerPage >= TotalCount;
    public int SkipItems => (CurrentPage - 1) * ItemsPerPage;
}
