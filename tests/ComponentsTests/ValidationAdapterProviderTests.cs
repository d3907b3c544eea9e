using System.ComponentModel.DataAnnotations;
using Components.Services;
using Components.Utility;
using ComponentsCommon.Validation.Adapters;
using ComponentsCommon.Validation.Attributes;
using FoolProof.Core;
using Microsoft.AspNetCore.Mvc.DataAnnotations;

namespace ComponentsTests;

public class ValidationAdapterProviderTests
{
    [Fact]
    public void EachAttributeGetsItsAdapter()
    {
        var provider = new CustomValidationAttributeAdapterProvider();

        Assert.IsType<FoolProofValidationAdapter>(provider.GetAttributeAdapter(new RequiredIfAttribute("Kind", 1), null));
        Assert.IsType<MaxFileSizeAttributeAdapter>(provider.GetAttributeAdapter(new MaxFileSizeAttribute(1024), null));
        Assert.IsType<FileTypeAttributeAdapter>(provider.GetAttributeAdapter(new FileTypeAttribute(), null));
        Assert.IsType<UserPasswordAttributeAdapter>(provider.GetAttributeAdapter(new UserPasswordAttribute(), null));
        // Anything else falls through to the stock MVC adapters.
        Assert.IsType<RequiredAttributeAdapter>(provider.GetAttributeAdapter(new RequiredAttribute(), null));
    }
}
