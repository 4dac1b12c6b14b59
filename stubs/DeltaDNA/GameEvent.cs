// Stand-in for DeltaDNA.GameEvent (DeltaDNA analytics SDK): an event name and its parameters.
namespace DeltaDNA
{
    public class GameEvent<T> where T : GameEvent<T>
    {
        public GameEvent(string name)
        {
            Name = name;
            parameters = new Params();
        }

        public string Name { get; private set; }

        public Params parameters { get; private set; }

        public T AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return (T)this;
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name) { }
    }
}
