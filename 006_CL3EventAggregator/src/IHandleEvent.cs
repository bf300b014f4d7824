namespace CL3EventAggregator
{
	/// <summary>
	/// Implement once per message type; Publish calls Handle for each matching type.
	/// </summary>
	public interface IHandleEvent<TMessage> : IHandleEvent where TMessage : IMessage
	{
		void Handle(TMessage message);
	}
}
