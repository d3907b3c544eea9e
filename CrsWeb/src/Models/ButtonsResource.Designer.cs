namespace CrsWeb.Models {
    public class ButtonsResource {
    }
}
