/*
 * A Sorter with an extra Root string, which starts empty rather than null.
 */
using System;

namespace ExtDirectStack
{
    public class Grouper : Sorter
    {
        public Grouper()
        {
            Root = "";
        }
        public String Root { get; set; }
    }
}
