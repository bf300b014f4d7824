namespace CL3EventAggregator
{
    /// <summary>
    /// Marks a class as an event that can be published; IHandleEvent&lt;IMessage&gt; receives every message.
    /// </summary>
    public interface IMessage
    {
    }
}
