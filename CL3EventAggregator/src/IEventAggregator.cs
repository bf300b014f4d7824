/*
 * The contract EventAggregator fulfils: subscribers register as plain objects, and messages of any
 * type can be published.
 */
namespace CL3EventAggregator
{
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message);
    }
}
