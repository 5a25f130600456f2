/// <summary>
/// 排序方式
/// </summary>
public enum SortType
{
    Asc,
    Desc
}
