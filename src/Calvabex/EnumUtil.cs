/*
 * Lists an enum type's values via Enum.GetValues, and counts them by enumerating that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex {
public static class EnumUtil {

    public static IEnumerable<T> GetValues<T>() {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    public static int CountValues<T>() {
        return GetValues<T>().Count();
    }

}
}
