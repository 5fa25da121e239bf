/*
 * Keeps per-language string tables and the active language for text lookups, and searches menu
 * object specs with a small query language. AddStrings fills a table per language code,
 * SetLanguage picks the active one, and the Get methods read from it, falling back to the id when
 * a key is missing. SpecSearch splits a query into terms, turns each into a set of specs by tag
 * substring or by a size, water quality or in-world count comparison, caches those sets and
 * combines them. Its keywords are read through SS, so a language must be set before the first
 * search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SS {

    /// <summary>
    /// The outer key is a language code; the code below reads codes it has never added, relying on
    /// the AutoDictionary indexer to yield an inner table for them.
    /// </summary>
    static AutoDictionary<string, Dictionary<string, string>> allStrings = new AutoDictionary<string, Dictionary<string, string>> ();
    /// <summary>
    /// Null until SetLanguage runs; Get, TryGet and Exists would then throw NullReferenceException,
    /// which their catch blocks do not handle.
    /// </summary>
    static Dictionary<string, string> currentStrings;

    static List<string> availableLanguages = new List<string> ();
    static HashSet<string> availableLanguagesSet = new HashSet<string> ();

    public static void AddStrings (StringFile stringFile, string twoLetterCode) {
        if (!availableLanguagesSet.Contains (twoLetterCode)) {
            availableLanguagesSet.Add (twoLetterCode);
            availableLanguages.Add (twoLetterCode);
        }
        var languageStrings = allStrings[twoLetterCode];
        // Keys already added for the same language by an earlier file are overwritten, so the last
        // file added wins.
        foreach (var key in stringFile.Keys) {
            languageStrings[key] = stringFile[key];
        }
    }

    public static void SetLanguage (string twoLetterCode, bool updateSearchTags) {
        currentStrings = allStrings[twoLetterCode];
        if (updateSearchTags) {
            Backbone.instance.store.UpdateSearchTags ();
        }
    }

    /// <summary>
    /// A missing id returns the id itself, so an untranslated key shows as its raw id instead of
    /// failing; TryGet behaves the same way.
    /// </summary>
    public static string Get (string id) {
        try {
            return currentStrings[id];
        } catch (KeyNotFoundException) {
            return id;
        }
    }

    public static string TryGet (string id) {
        try {
            return currentStrings[id];
        } catch (KeyNotFoundException) {
            return id;
        }
    }

    /// <summary>
    /// Unlike Get, a missing id or language is logged as an exception before falling back to the
    /// id.
    /// </summary>
    public static string GetForLanguage (string id, string languageCode) {
        try {
            return allStrings[languageCode][id];
        } catch (KeyNotFoundException) {
            Debug.LogException (new Exception (("String not found: {0}").Insert (id)));
            return id;
        }
    }

    /// <summary>
    /// Any exception while Insert fills in the values is logged with the id and the current
    /// language, and the result is then an empty string, not the id.
    /// </summary>
    public static string Get (string id, params object[] inserts) {
        try {
            return Get (id).Insert (inserts);
        } catch (Exception) {
            Debug.LogException (new Exception ("Format exception, {X} numbers are probably wrong in string: " + id +
                ", current language: " + GlobalSave.instance.language));
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the active language only, so an id present only in another language gives false.
    /// </summary>
    internal static bool Exists (string v) {
        return currentStrings.ContainsKey (v);
    }

    public static List<DropdownData> GetAvailableLanguagesForDropdown () {
        var d = new List<DropdownData> ();
        foreach (var lan in availableLanguages) {
            // Reads the languageName and font entries from each language's own table, not the
            // active one; a missing entry is logged and the key itself is passed on.
            d.Add (new DropdownData (lan, GetForLanguage ("languageName", lan), GetForLanguage ("font", lan)));
        }
        return d;
    }

    public static List<string> GetAvailableLanguages () {
        return availableLanguages;
    }

    /// <summary>
    /// The active table is one of the inner tables, so it is emptied too; until AddStrings and
    /// SetLanguage run again, Get returns every id unchanged.
    /// </summary>
    internal static void Clear () {
        allStrings.Clear ();
        currentStrings.Clear ();
        availableLanguages.Clear ();
        availableLanguagesSet.Clear ();
    }
}

/// <summary>
/// Keeps the keyword table built once by Init and a per-term cache of result sets that is never
/// cleared here, so a cached term keeps the results of the first search that used it.
/// </summary>
public class SpecSearch {
    bool init;
    List<ObjectSpec> menuSpecs;
    string size;
    string waterQuality;
    string count;
    AutoDictionary<string, Dictionary<string, Func<ObjectSpec,int,bool>>> specialLookup;
    HashSet<string> cannotCacheTerms;

    readonly Dictionary<string, HashSet<ObjectSpec>> cache = new Dictionary<string, HashSet<ObjectSpec>>();
    /// <summary>
    /// Search clears and returns this same instance on every call, so a caller that keeps a result
    /// must copy it before searching again.
    /// </summary>
    readonly HashSet<ObjectSpec> final = new HashSet<ObjectSpec>();

    internal HashSet<ObjectSpec> Search (string search) {
        final.Clear ();
        Init ();
        // A keyword containing a space would be split apart by the Split below; swapping keywords
        // for digit tokens first keeps each one inside a single term, and AdaptTerms swaps them
        // back.
        AdaptSearch(ref search);
        var terms = search.Split (' ');
        // An empty query returns the cleared set, so no terms means no results rather than every
        // spec.
        if (search == string.Empty) {
            return final;
        }
        AdaptTerms(terms);
        var searchHashsets = new List<HashSet<ObjectSpec>> ();
        //keys established at Init, part before the special character
        var currentStatement = (Func < ObjectSpec, int, bool>)null;
        var currentDictionary = (Dictionary<string, Func<ObjectSpec, int, bool>>)null;
        var currentShift = 0;
        foreach (var term in terms) {
            if (term == string.Empty) continue;
            term.ToLowerInvariant ();
            if (!cache.TryGetValue (term, out var specSet)) {
                specSet = new HashSet<ObjectSpec> ();
                string[] splitTerm = null;
                // Operators are tested from most to least specific: size<=5 also contains '<' and
                // '=', so '<=' and '>=' must be checked before '<', '>' and '='. The full-width
                // colon is accepted the same as ':'.
                if (term.Contains (":")) {
                    splitTerm = term.Split (':');
                    // The text before the operator must be a keyword registered in Init and the
                    // text after it a whole number; otherwise the term falls back to a plain tag
                    // search on its whole text.
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[1], out currentShift)) {
                        currentStatement = currentDictionary[":"];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains ("：")) {
                    splitTerm = term.Split ('：');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[1], out currentShift)) {
                        currentStatement = currentDictionary["："];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains ("<=")) {
                    // Splitting on both characters turns size<=5 into size, an empty string and 5,
                    // which is why the number is read from index 2.
                    splitTerm = term.Split ('<', '=');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[2], out currentShift)) {
                        currentStatement = currentDictionary["<="];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains (">=")) {
                    splitTerm = term.Split ('>', '=');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[2], out currentShift)) {
                        currentStatement = currentDictionary[">="];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains ("<")) {
                    splitTerm = term.Split ('<');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[1], out currentShift)) {
                        currentStatement = currentDictionary["<"];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains (">")) {
                    splitTerm = term.Split ('>');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[1], out currentShift)) {
                        currentStatement = currentDictionary[">"];
                    } else {
                        currentStatement = null;
                    }
                } else if (term.Contains ("=")) {
                    splitTerm = term.Split ('=');
                    if (specialLookup.TryGetValue (splitTerm[0], out currentDictionary) && int.TryParse (splitTerm[1], out currentShift)) {
                        currentStatement = currentDictionary["="];
                    } else {
                        currentStatement = null;
                    }
                } else {
                    currentStatement = null;
                }
                // A comparison tests every menu spec against the parsed number; a plain term
                // matches a spec when any of its search tags contains the term as a substring.
                foreach (var spec in menuSpecs) {
                    if (currentStatement != null) {
                        if (currentStatement.Invoke(spec, currentShift)) {
                            specSet.Add (spec);
                        };
                    } else {
                        foreach (var specTag in spec.GetSearchTags()) {
                            if (specTag.Contains (term)) {
                                specSet.Add (spec);
                            }
                        }
                    }
                }
                // Count terms are left out of the cache because in-world counts change during
                // play; terms without an operator are always cached.
                if (splitTerm == null || splitTerm.Length < 1 || !cannotCacheTerms.Contains (splitTerm[0])) {
                    cache[term] = specSet;
                }
            }
            // Empty sets are kept only for comparison terms; a plain word that matches nothing
            // adds no set at all.
            if (specSet.Count > 0 || currentStatement != null) {
                searchHashsets.Add (specSet);
            }
        }
        // While final is empty a set is unioned into it; once it holds specs, each later set is
        // intersected with it. For example, sets {A,B} then {B,C} leave {B}.
        foreach (var set in searchHashsets) {
            if (final.Count == 0) {
                final.UnionWithNoAlloc (set);
            } else {
                final.IntersectWith (set);
            }
        }
        return final;
    }

    private void AdaptSearch (ref string search) {
        search = search.Replace(waterQuality, "943723");
        search = search.Replace(size, "104710");
    }

    private void AdaptTerms(string[] terms) {
        for (int i = 0; i < terms.Length; i++) {
            terms[i] = terms[i].Replace("943723", waterQuality);
            terms[i] = terms[i].Replace("104710", size);
        }
    }

    /// <summary>
    /// Runs once, so menu specs and the localized keywords are fixed at the first Search; a later
    /// language change is not picked up here. Only specs with a menu tag become searchable.
    /// </summary>
    void Init () {
        if (init) {
            return;
        }
        menuSpecs = new List<ObjectSpec> ();
        foreach (var spec in Backbone.instance.store.allObjectSpecs.Values) {
            if (spec.GetMenuTag () != null) {
                menuSpecs.Add (spec);
            }
        }
        // Keywords are lower-cased, and each gets seven operators, of which ':', the full-width
        // colon and '=' all mean equality.
        size = SS.Get ("searchSize").ToLowerInvariant();
        waterQuality = SS.Get ("searchWaterQuality").ToLowerInvariant();
        count = SS.Get ("searchCount").ToLowerInvariant();

        specialLookup = new AutoDictionary<string, Dictionary<string, Func<ObjectSpec, int, bool>>>();
        specialLookup[size][":"] = SizeEqual;
        specialLookup[size]["："] = SizeEqual;
        specialLookup[size]["="] = SizeEqual;
        specialLookup[size]["<"] = SizeLessThan;
        specialLookup[size]["<="] = SizeLessThanOrEqualTo;
        specialLookup[size][">"] = SizeGreaterThan;
        specialLookup[size][">="] = SizeGreaterThanOrEqualTo;
        specialLookup[waterQuality][":"] = WQEqual;
        specialLookup[waterQuality]["："] = WQEqual;
        specialLookup[waterQuality]["="] = WQEqual;
        specialLookup[waterQuality]["<"] = WQLessThan;
        specialLookup[waterQuality]["<="] = WQLessThanOrEqualTo;
        specialLookup[waterQuality][">"] = WQGreaterThan;
        specialLookup[waterQuality][">="] = WQGreaterThanOrEqualTo;
        specialLookup[count][":"] = CEqual;
        specialLookup[count]["："] = CEqual;
        specialLookup[count]["="] = CEqual;
        specialLookup[count]["<"] = CLessThan;
        specialLookup[count]["<="] = CLessThanOrEqualTo;
        specialLookup[count][">"] = CGreaterThan;
        specialLookup[count][">="] = CGreaterThanOrEqualTo;

        cannotCacheTerms = new HashSet<string>();
        cannotCacheTerms.Add(count);

        init = true;
    }

    /// <summary>
    /// Specs without an animal never match any size comparison.
    /// </summary>
    bool SizeEqual (ObjectSpec spec, int value) {
        return spec.animal != null && spec.animal.GetMaxSize () == value;
    }
    bool SizeGreaterThanOrEqualTo (ObjectSpec spec, int value) {
        return spec.animal != null && spec.animal.GetMaxSize () >= value;
    }
    bool SizeLessThanOrEqualTo (ObjectSpec spec, int value) {
        // The less-than forms also reject a max size of 0: with size<5, a spec of size 0 fails
        // while one of size 3 passes, yet size=0 still matches it.
        return spec.animal != null && spec.animal.GetMaxSize () <= value && spec.animal.GetMaxSize() != 0;
    }
    bool SizeGreaterThan (ObjectSpec spec, int value) {
        return spec.animal != null && spec.animal.GetMaxSize () > value;
    }
    bool SizeLessThan (ObjectSpec spec, int value) {
        return spec.animal != null && spec.animal.GetMaxSize () < value && spec.animal.GetMaxSize() != 0;
    }

    bool WQEqual(ObjectSpec spec, int value) {
        // Stats come from the spec's GetAnimalStats event; a spec with no stats or no waterQuality
        // entry fails every water-quality comparison.
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value == value;
    }
    bool WQGreaterThanOrEqualTo(ObjectSpec spec, int value) {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value >= value;
    }
    bool WQLessThanOrEqualTo(ObjectSpec spec, int value) {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value <= value;
    }
    bool WQGreaterThan(ObjectSpec spec, int value) {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value > value;
    }
    bool WQLessThan(ObjectSpec spec, int value) {
        var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && stats.waterQuality != null && stats.waterQuality.value < value;
    }

    bool CEqual(ObjectSpec spec, int value) {
        // Reads the live count for the spec's modified id from the model, which is why count terms
        // skip the cache.
        return (ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] == value);
    }
    bool CGreaterThanOrEqualTo(ObjectSpec spec, int value) {
        return (ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] >= value);
    }
    bool CLessThanOrEqualTo(ObjectSpec spec, int value) {
        return (ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] <= value);
    }
    bool CGreaterThan(ObjectSpec spec, int value) {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] > value;
    }
    bool CLessThan(ObjectSpec spec, int value) {
        return (ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] < value);
    }
}
