namespace Common.model
{
    /// <summary>
    /// Event data that carries one value, such as the table of registers that changed.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
