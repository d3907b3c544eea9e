namespace CrsWeb.Models {
    public class CrsResource {
    }
}
