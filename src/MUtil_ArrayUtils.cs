////////////   function library for array modification

using System;
using System.Collections.Generic;



/**
 * Array utilities
 */
public class MUtil_ArrayUtils<T>
{
    /**
     * Combine T Array with a List<T> and return the Array result.
     */
    public static T[] combineArrays(T[] a, List<T> b)
    {
        // Copies a first and then b, so result keeps the order of a followed by b. Throws if a or
        // b is null.
        T[] result = new T[a.Length + b.Count];
        a.CopyTo (result, 0);
        b.CopyTo (result, a.Length);
        return result;
    }
}
