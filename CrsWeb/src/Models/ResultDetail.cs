namespace CrsWeb.Models
{
    /// <summary>
    /// Body of an API answer that carries only a detail, e.g. the reason a request was refused.
    /// </summary>
    public class ResultDetail<T>
    {
        public ResultDetail(T detail)
        {
            Detail = detail;
        }

        public T Detail { get; set; }
    }
}
