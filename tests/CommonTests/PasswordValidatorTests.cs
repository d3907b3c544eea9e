using ComponentsCommon.Services.Identity.Models;
using ComponentsCommon.Services.Identity.Services;
using ComponentsCommon.Services.Identity.Store;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace CommonTests;

public class PasswordValidatorTests
{
    private static readonly UserManager<CustomUser> Manager = new(
        new CustomUserStore<CustomUser>(NullLogger<CustomUserStore<CustomUser>>.Instance, null),
        Options.Create(new IdentityOptions
        {
            Password = { RequiredLength = 8, RequireDigit = true, RequireLowercase = true, RequireUppercase = true, RequireNonAlphanumeric = true, RequiredUniqueChars = 5 }
        }),
        null, null, null, null, null, null, null);

    [Theory]
    [InlineData("Ab1!xyz", "PasswordTooShort")]
    [InlineData("Abcdefg12", "PasswordRequiresNonAlphanumeric")]
    [InlineData("Abcdefg!!", "PasswordRequiresDigit")]
    [InlineData("ABCDEF1!", "PasswordRequiresLower")]
    [InlineData("abcdef1!", "PasswordRequiresUpper")]
    [InlineData("Aa1!Aa1!", "PasswordRequiresUniqueChars")]
    [InlineData("Aa1!Bb2@", null)]
    public async Task RefusesPasswordBreakingARule(string password, string expectedError)
    {
        var result = await new CustomPasswordValidator<CustomUser>().ValidateAsync(Manager, new CustomUser(), password);
        if (expectedError == null)
            Assert.True(result.Succeeded);
        else
            Assert.Equal([expectedError], result.Errors.Select(e => e.Code));
    }
}
