/*
 * Finds repeated names in a document's name list by comparing every pair of entries field by
 * field, and reports the later entry of each matching pair by its 1-based position.
 */
using Components;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Events;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
    /// <summary>
    /// Returns an empty list when no two entries match, including for empty or single-entry input.
    /// </summary>
    private List<int> ValidateForDuplNames(List<CrsWeb.Models.Doc.Name> name)
    {
        List<int> dn_ind = new List<int>();
        for (int i1 = 0; i1 < name.Count(); i1++)
        {
            // Starting at i1+1 compares each unordered pair once and never compares an entry with
            // itself.
            for (int i2 = i1+1; i2 < name.Count(); i2++)
            {
                // Single name parts match when both are null, or both are set with equal Value and
                // xnlNameType. Middle names match when the lists have equal length and together
                // group into that many distinct (Value, xnlNameType) keys, so [A,B] and [B,A]
                // match. Suffix, Title and GenerationIdentifier match when both are empty, or have
                // equal counts and every element of the first list is found in the second.
                if ((name[i1].LastName == null && name[i2].LastName == null || 
                     name[i1].LastName != null && name[i2].LastName != null && name[i1].LastName.Value == name[i2].LastName.Value && name[i1].LastName.xnlNameType == name[i2].LastName.xnlNameType) && 
                    (name[i1].FirstName == null && name[i2].FirstName == null || 
                     name[i1].FirstName != null && name[i2].FirstName != null && name[i1].FirstName.Value == name[i2].FirstName.Value && name[i1].FirstName.xnlNameType == name[i2].FirstName.xnlNameType) && 
                     name[i1].NameType == name[i2].NameType && name[i1].PrecedingTitle == name[i2].PrecedingTitle && name[i1].GeneralSuffix == name[i2].GeneralSuffix && 
                     (name[i1].NamePrefix == null && name[i2].NamePrefix == null ||
                      name[i1].NamePrefix != null && name[i2].NamePrefix != null && name[i1].NamePrefix.Value == name[i2].NamePrefix.Value && name[i1].NamePrefix.xnlNameType == name[i2].NamePrefix.xnlNameType)  &&       
                    (name[i1].MiddleName.Count() == 0 && name[i2].MiddleName.Count() == 0  || name[i1].MiddleName.Count() == name[i2].MiddleName.Count() && 
                     name[i1].MiddleName.Concat(name[i2].MiddleName).GroupBy(x => new { x.Value, x.xnlNameType }).Count() == name[i1].MiddleName.Count()) &&
                     (name[i1].Suffix.Count() == 0 && name[i2].Suffix.Count() == 0 ||  name[i1].Suffix != null && name[i2].Suffix != null && name[i1].Suffix.Count() > 0 && name[i2].Suffix != null && name[i2].Suffix.Count() > 0 && 
                     name[i1].Suffix.Count() == name[i2].Suffix.Count() && name[i1].Suffix.Where(s1 => name[i2].Suffix.All(s2 => s1 != s2)).Count() == 0) &&
                     (name[i1].Title.Count() == 0 && name[i2].Title.Count() == 0  || name[i1].Title != null && name[i2].Title != null && name[i1].Title.Count() > 0 && name[i2].Title != null && name[i2].Title.Count() > 0 && 
                     name[i1].Title.Count() == name[i2].Title.Count() && name[i1].Title.Where(s1 => name[i2].Title.All(s2 => s1 != s2)).Count() == 0) &&
                     (name[i1].GenerationIdentifier.Count() == 0 && name[i2].GenerationIdentifier.Count() == 0  || name[i1].GenerationIdentifier != null && name[i2].GenerationIdentifier != null && name[i1].GenerationIdentifier.Count() > 0 && 
                     name[i2].GenerationIdentifier.Count() > 0 && name[i1].GenerationIdentifier.Count() == name[i2].GenerationIdentifier.Count() && 
                     name[i1].GenerationIdentifier.Where(s1 => name[i2].GenerationIdentifier.All(s2 => s1 != s2)).Count() == 0))
                {
                    // Stores i2 + 1, so the second entry of a pair is reported as position 2, not
                    // index 1.
                    dn_ind.Add(i2 + 1);
                }
            }
        }

        // One entry can match several earlier ones. If entries 2 and 3 both equal entry 1,
        // position 3 is added twice, and Distinct returns [2, 3].
        return dn_ind.Distinct().ToList();
    }
}
