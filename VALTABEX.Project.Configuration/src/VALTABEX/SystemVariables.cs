/*
 * Holds two shared string-to-int tables, both null until assigned.
 */
using System.Collections.Generic;

namespace VALTABEX
{
    class SystemVariables
    {
        internal static Dictionary<string, int> TableA;

        internal static Dictionary<string, int> TableB;
    }
}
