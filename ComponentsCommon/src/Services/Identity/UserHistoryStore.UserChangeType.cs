/*
 * Lists the contact fields whose changes are recorded, with fixed integer codes 1 and 2.
 */
namespace ComponentsCommon.Services.Identity;

public enum UserChangeType : int
{
    PhoneNumber = 1,
    Email = 2
}
