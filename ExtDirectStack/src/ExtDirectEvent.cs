/*
 * An event message whose type is always "event", carrying a name and any payload; GetEvents sends
 * arrays of these as JSON.
 */
namespace ExtDirectStack
{
    public class ExtDirectEvent
    {
        public string type { get; private set; }
        public string name {get;set;}
        public object data {get;set;}

        public ExtDirectEvent()
        {
            this.type = "event";
        }
        
        public ExtDirectEvent( string name, object data )
            : this() 
        {
            this.name = name;
            this.data = data;
        }
    }
}
