/*
 * Compares CRS organisation data field by field. A pair of values is equal when both are null,
 * unequal when only one is null, and otherwise decided by comparing the fields with !=.
 * OrganisationEquals combines the other checks: country codes, then the In, Name and Address lists
 * compared through ListEquals with the matching per-item comparer. It returns false at the first
 * difference.
 */
using CrsWeb.Models.Doc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CrsWeb.Utility
{
    public static class EqualityHelper
    {
        /// <summary>
        /// Compares the lists as multisets, ignoring order. Both lists must be non-null. For each
        /// item of list1, the number of equal items in list1 must match the number in list2. For
        /// example, [a,a,b] against [a,b,b] fails at a, with 2 against 1. When compareFunction is
        /// an equivalence, equal lengths plus matching counts leave no extra items in list2. The
        /// cost grows with the square of the length.
        /// </summary>
        public static bool ListEquals<T>(this List<T> list1, List<T> list2, Func<T, T, bool> compareFunction) where T : class
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                T currObject = list1[i];
                List<T> list1Objs = list1.Where(x => compareFunction(x, currObject)).ToList();
                List<T> obj2ResCountryCodeRes = list2.Where(x => compareFunction(x, currObject)).ToList();
                if (list1Objs.Count != obj2ResCountryCodeRes.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks for equal lengths, an equal number of distinct items, and that no distinct item
        /// of obj1 is missing from obj2. Distinct and Except use CrsCountryCode's own Equals and
        /// GetHashCode. Multiplicities are not compared: [UA,UA,PL] against [UA,PL,PL] passes, with
        /// lengths 3 and 3, 2 distinct each, and an empty Except.
        /// </summary>
        public static bool ResCountryCodeEquals(this List<CrsCountryCode> obj1, List<CrsCountryCode> obj2)
        {
            if (obj1.Count != obj2.Count)
            {
                return false;
            }
            List<CrsCountryCode> obj1Cur = obj1.Distinct().ToList();
            List<CrsCountryCode> obj2Cur = obj2.Distinct().ToList();

            if (obj1Cur.Count != obj2Cur.Count)
            {
                return false;
            }
            if (obj1Cur.Except(obj2Cur).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares Value, INType and IssuedBy.
        /// </summary>
        public static bool InTypeEquals(this InType obj1, InType obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null)
            {
                return false;
            }

            if (obj2 == null)
            {
                return false;
            }

            if (obj1.Value != obj2.Value)
            {
                return false;
            }

            if (obj1.INType != obj2.INType)
            {
                return false;
            }

            if (obj1.IssuedBy != obj2.IssuedBy)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares Value and NameType.
        /// </summary>
        public static bool OrganisationNameEquals(this OrganisationName obj1, OrganisationName obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null)
            {
                return false;
            }

            if (obj2 == null)
            {
                return false;
            }

            if (obj1.Value != obj2.Value)
            {
                return false;
            }

            if (obj1.NameType != obj2.NameType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the country code, free-form address and legal address type, then the fixed
        /// address parts through AddressFixEquals.
        /// </summary>
        public static bool AddressEquals(this CrsRepAddress obj1, CrsRepAddress obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null)
            {
                return false;
            }

            if (obj2 == null)
            {
                return false;
            }


            if (obj1.CountryCode != obj2.CountryCode)
            {
                return false;
            }

            if (obj1.AddressFree != obj2.AddressFree)
            {
                return false;
            }

            if (obj1.LegalAddressTypeValue != obj2.LegalAddressTypeValue)
            {
                return false;
            }

            if (!AddressFixEquals(obj1.AddressFix, obj2.AddressFix))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// obj1's ResCountryCode, In, Name and Address lists are read directly, so they must be
        /// non-null when both organisations are present.
        /// </summary>
        public static bool OrganisationEquals(this Organisation obj1, Organisation obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null)
            {
                return false;
            }

            if (obj2 == null)
            {
                return false;
            }

            if (!obj1.ResCountryCode.ResCountryCodeEquals(obj2.ResCountryCode))
            {
                return false;
            }

            if (!obj1.In.ListEquals(obj2.In, InTypeEquals))
            {
                return false;
            }

            if (!obj1.Name.ListEquals(obj2.Name, OrganisationNameEquals))
            {
                return false;
            }

            if (!obj1.Address.ListEquals(obj2.Address, AddressEquals))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares all nine fixed-address fields in turn. The first difference returns false.
        /// </summary>
        static bool AddressFixEquals(AddressFix obj1, AddressFix obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null)
            {
                return false;
            }

            if (obj2 == null)
            {
                return false;
            }


            if (obj1.Street != obj2.Street)
            {
                return false;
            }

            if (obj1.BuildingIdentifier != obj2.BuildingIdentifier)
            {
                return false;
            }

            if (obj1.SuiteIdentifier != obj2.SuiteIdentifier)
            {
                return false;
            }

            if (obj1.FloorIdentifier != obj2.FloorIdentifier)
            {
                return false;
            }

            if (obj1.DistrictName != obj2.DistrictName)
            {
                return false;
            }

            if (obj1.POB != obj2.POB)
            {
                return false;
            }

            if (obj1.PostCode != obj2.PostCode)
            {
                return false;
            }

            if (obj1.City != obj2.City)
            {
                return false;
            }

            if (obj1.CountrySubentity != obj2.CountrySubentity)
            {
                return false;
            }

            return true;

        }
    }
}
