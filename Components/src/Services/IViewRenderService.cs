/*
 * Contract that renders a named view with a model to a string.
 */
namespace Components.Services;

public interface IViewRenderService
{
    Task<string> RenderToStringAsync(string viewName, object model);
}
