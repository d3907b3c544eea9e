/*
 * Registers the custom Identity role, user, lockout and history stores, the password validator,
 * and optionally a password hasher and a refresh-token store in the DI container. It returns the
 * same collection so calls can be chained.
 */
using ComponentsCommon.Services.Identity.Interfaces;
using ComponentsCommon.Services.Identity.Models;
using ComponentsCommon.Services.Identity.Services;
using ComponentsCommon.Services.Identity.Store;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace ComponentsCommon.Services.Identity;

public static class CustomUserExtensions
{
    /// <summary>
    /// Добавление кастомного пользователя
    /// </summary>
    /// <param name="services"></param>
    /// <param name="addCustomPasswordHasher">Добавить кастомный хешер пароля</param>
    /// <param name="addRefreshTokenStore">Добавить хранилище refreshToken</param>
    /// <returns></returns>
    public static IServiceCollection AddCustomUser(this IServiceCollection services,
        bool addCustomPasswordHasher = false, bool addRefreshTokenStore = false)
    {
        // Each interface gets its own registration. A scope that resolves IUserStore,
        // IUserRoleStore and IUserLockoutStore therefore gets separate CustomUserStore instances.
        // Add* does not replace earlier registrations, and the last one wins when a single service
        // is resolved.
        services.AddScoped<IRoleStore<CustomRole>, CustomRoleStore<CustomRole>>();
        services.AddScoped<IUserStore<CustomUser>, CustomUserStore<CustomUser>>();
        services.AddScoped<IUserRoleStore<CustomUser>, CustomUserStore<CustomUser>>();
        services.AddScoped<IUserLockoutStore<CustomUser>, CustomUserStore<CustomUser>>();
        services.AddScoped<IPasswordValidator<CustomUser>, CustomPasswordValidator<CustomUser>>();
        if (addCustomPasswordHasher)
        {
            // When the flag is false, no IPasswordHasher is registered here.
            services.AddScoped<IPasswordHasher<CustomUser>, CustomPasswordHasher<CustomUser>>();
        }
        // As a singleton, one history store serves every request, so it cannot take scoped
        // services as constructor dependencies.
        services.AddSingleton<IUserHistoryStore<CustomUser>, CustomUserHistoryStore<CustomUser>>();
        if (addRefreshTokenStore)
        {
            // The refresh-token store is registered only on request, and also as a singleton.
            services.AddSingleton<IRefreshTokenStore, CustomRefreshTokenStore>();
        }
        return services;
    }
}
