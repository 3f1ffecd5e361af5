using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Utils.Client
{
    public static class EnumUtils
    {
        /// <summary>
        /// Every value the enum defines, in their numeric order (a flags enum's named combinations
        /// included).
        /// </summary>
        public static IEnumerable<T> ToCollection<T>() where T : struct, Enum => Enum.GetValues<T>();
    }
}
