/*
 * Holds an exported method's name and len, the argument count that GetApi advertises to clients.
 */
namespace ExtDirectStack.Api
{
    internal class MethodDefinition
    {
        public MethodDefinition( string name, int parameterCount )
        {
            this.name = name;
            this.len = parameterCount;
        }
        public string name { get; set; }
        public int len { get; set; }
        
    }
}
