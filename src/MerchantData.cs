/*
 * Stores a merchant entry that names either a single object spec by id or several by ids, and
 * tests those specs against a caller's predicate after looking them up in the backbone store's
 * spec table.
 */
using System;

public class MerchantData
{
    public string messageId;
    public string id;
    public string[] ids;
    public int quantity;

    /// <summary>
    /// Returns the predicate's result for id when id is set; otherwise returns true at the first
    /// entry in ids that passes, and false if none does. Any exception from a lookup or the
    /// predicate yields false, and so does a null ids array, because the foreach then throws.
    /// </summary>
    internal bool Contains(Func<ObjectSpec, bool> func)
    {
        try
        {
            if (id != null)
            {
                return func(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id]);
            }
            else
            {
                foreach (string s in ids)
                {
                    bool success = func(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[s]);
                    if (success)
                    {
                        return success;
                    }
                }
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
