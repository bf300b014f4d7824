namespace CL3EventAggregator
{
	/// <summary>
	/// Non-generic base, so a subscriber's handler interfaces can be found by type.
	/// </summary>
	public interface IHandleEvent
	{
	}

	/// <summary>
	/// Implement once per message type; Publish calls Handle for each matching type.
	/// </summary>
	public interface IHandleEvent<TMessage> : IHandleEvent where TMessage : IMessage
	{
		void Handle(TMessage message);
	}
}
