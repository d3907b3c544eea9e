/*
 * Pairs a long Id with a string Value; it holds no logic.
 */
namespace CrsWeb.Models.Doc;

public class KeyValue
{
    public long Id { get; set; }
    public string Value { get; set; }
}
