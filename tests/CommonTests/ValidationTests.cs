using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Services.Sms;
using ComponentsCommon.Validation.Attributes;

namespace CommonTests;

public class ValidationTests
{
    private static List<string> Invalid(object model)
    {
        var results = new List<ValidationResult>();
        Validator.TryValidateObject(model, new ValidationContext(model), results, true);
        return results.SelectMany(r => r.MemberNames).ToList();
    }

    [Fact]
    public void RequiredIf_RequiresPasswordOnlyForAtompark()
    {
        var model = new OrgSmsProviderModel { Id = 1, IdOrg = 1, Provider = SmsProvider.TurboSMS, Login = "login-token", Sender = "CRS" };
        Assert.Empty(Invalid(model));

        model.Provider = SmsProvider.Atompark;
        Assert.Equal([nameof(OrgSmsProviderModel.Password)], Invalid(model));

        model.Password = "secret-1";
        Assert.Empty(Invalid(model));
    }

    [Theory]
    [InlineData("12345678", true, false)]
    [InlineData("1234567890", true, true)]
    [InlineData("АБ123456", true, true)]
    [InlineData("1234567", false, false)]
    [InlineData("12345678901", false, false)]
    [InlineData("AB123456", false, false)]
    public void EdrpouAndRnokppPatterns(string code, bool edrpouOrRnokpp, bool rnokpp)
    {
        Assert.Equal(edrpouOrRnokpp, new EdrpouRnokppRegexAttribute().IsValid(code));
        Assert.Equal(rnokpp, new RnokppRegexAttribute().IsValid(code));
    }

    [Fact]
    public void EdrpouRnokpp_MessageComesFromTheResources()
    {
        Assert.Equal("Поле Код не відповідає формату ЄДРПОУ або РНОКПП", new EdrpouRnokppRegexAttribute().FormatErrorMessage("Код"));
    }
}
