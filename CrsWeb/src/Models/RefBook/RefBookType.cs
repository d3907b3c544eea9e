/*
 * Reference book kinds with explicit, non-consecutive numbers. The order of the members does not
 * affect any value.
 */
namespace CrsWeb.Models.RefBook;

public enum RefBookType
{
    HBMIXNAMES = 3007,
    HBMIXADDRESSES = 3005,
    HBCOUNTRY = 12,
    HBTAXINSP = 6, 
    HBMIXDOCTYPES = 3006,
    HBMIXACCOUNTNUMBERTYPES = 3002,
    HBMIXCTRLPERSONTYPES = 3003,
    HBCURRENCY = 11,
    HBMIXPAYMENTTYPES = 3008

}
