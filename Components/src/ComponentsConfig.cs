/*
 * Defines the option classes for the components library and the extension methods that register
 * its services. AddComponents registers the option type through the options system, so the
 * caller's delegate changes a ComponentsConfig whose property initializers already hold the
 * defaults. It also adds singletons for validation adapters, the user-agent parser, and the
 * reference-book and page stores. AddViewRenderService is a separate call.
 */
using System;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using UAParser.FormFactor;
using ComponentsCommon.Services.RefBook;
using Components.Services;
using Components.Services.Page;

namespace Components;

public class PopupConfig
{
    public bool InvertButtonsOrder { get; set; }
}

public class ComponentsConfig
{
    /// <summary>
    /// Генерировать один общий скрипт &lt;BODY/&gt;
    /// </summary>
    public bool JoinHelpersScript { get; set; } = true;
    
    /// <summary>
    /// Минифицировать скрипты
    /// </summary>
    public bool MinifyHelpersScript { get; set; } = true;

    /// <summary>
    /// Настройки для страницы справочника
    /// </summary>
    public Models.RefBook.RefBookConfig RefBook { get; set; } = new();
    
    /// <summary>
    /// Настройки для страницы <see cref="Services.Page.Page"/>
    /// </summary>
    public Services.Page.PageConfig Page { get; set; } = new();

    public PopupConfig Popup { get; set; } = new();

    public string? BreadcrumbsRoot { get; set; }
}

public static class ComponentsExtensions
{
    /// <summary>
    /// Регистрирует необходимые сервисы для работы компонентов
    /// </summary>
    /// <param name="defaultContextService">Добавить стандатный сервис контекста</param>
    public static void AddComponents(this IServiceCollection services, Action<ComponentsConfig>? configureOptions = null, bool defaultContextService = false)
    {
        services.AddSingleton<IValidationAttributeAdapterProvider, Services.CustomValidationAttributeAdapterProvider>();

        // When false, no IContextService is registered here.
        if (defaultContextService)
            services.AddSingleton<Interfaces.IContextService, Services.DefaultContextService>();

        // With no delegate, an empty one is passed so the options are still registered and keep
        // their initializer defaults.
        services.Configure(configureOptions ?? (options => {}));

        // The parser is built once, here at registration, and that instance is shared.
        services.AddSingleton<IUAParser>(Parser.GetDefault());

        services.AddSingleton<IRefBookStore, RefBookStore>();
        services.AddSingleton<IPageStore, PageStore>();
    }
    
    public static void AddViewRenderService(this IServiceCollection services)
    {
        // Scoped, so each scope, such as a request, gets its own renderer.
        services.AddScoped<IViewRenderService, ViewRenderService>();
    }
}
