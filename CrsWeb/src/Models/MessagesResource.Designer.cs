namespace CrsWeb.Models {
    public class MessagesResource {
    }
}
