namespace CrsWeb.Models {
    public class GlobalResource {
    }
}
