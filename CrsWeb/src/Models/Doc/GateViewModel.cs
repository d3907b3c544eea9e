/*
 * Pairs an integer Id with a Name; it holds no logic.
 */
namespace CrsWeb.Models.Doc;

public class GateViewModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
