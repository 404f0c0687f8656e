// Stand-in for EPiServer.Common.Sorting.SortingDirection of the common framework.
namespace EPiServer.Common.Sorting
{
    public enum SortingDirection
    {
        Ascending,
        Descending
    }
}
