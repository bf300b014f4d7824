/*
 * Routes published messages to subscribers according to the IHandleEvent<T> interfaces each
 * subscriber implements. EventAggregator keeps one EventDispatcher per subscriber in a list
 * guarded by a lock. Each dispatcher holds its subscriber only weakly and caches, per message
 * type, the Handle method to call by reflection. Publish copies the list, lets each dispatcher
 * deliver the message, and then drops dispatchers whose subscriber has been garbage collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CL3EventAggregator
{
    public sealed class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// A single shared instance; the private constructor makes this the only way to obtain one.
        /// </summary>
        public static EventAggregator Instance { get; } = new EventAggregator();

        private readonly List<EventDispatcher> dispatchers = new List<EventDispatcher>();

        EventAggregator()
        {
        }

        public void Publish(object message)
        {
            EventDispatcher[] currentDispatcher;
            lock (dispatchers)
            {
                // The snapshot lets handlers run outside the lock, so they can subscribe,
                // unsubscribe or publish without the list changing under this loop.
                currentDispatcher = dispatchers.ToArray();
            }

            // Handle returns false only when the subscriber has been collected; those dispatchers
            // are gathered here and removed in a second locked pass.
            List<EventDispatcher> staleDispatcher = currentDispatcher.Where(p => !p.Handle(message)).ToList();

            if (staleDispatcher.Any())
            {
                lock (dispatchers)
                {
                    staleDispatcher.ForEach(p => dispatchers.Remove(p));
                }
            }
        }

        public void Subscribe(object subscriber)
        {
            lock (dispatchers)
            {
                // Matching by identity keeps at most one dispatcher per subscriber, so a repeated
                // Subscribe does not double delivery, and Unsubscribe's SingleOrDefault finds at
                // most one match.
                if (dispatchers.Any(p => p.Matches(subscriber)))
                {
                    return;
                }

                dispatchers.Add(new EventDispatcher(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (dispatchers)
            {
                EventDispatcher nominatedDispatcher = dispatchers.SingleOrDefault(p => p.Matches(subscriber));
                if (nominatedDispatcher != null)
                {
                    dispatchers.Remove(nominatedDispatcher);
                }
            }
        }
    }


    public class EventDispatcher
    {
        /// <summary>
        /// A weak reference, so subscribing does not keep the subscriber alive.
        /// </summary>
        readonly WeakReference reference;

        readonly Dictionary<Type, System.Reflection.MethodInfo> supportedHandlers;

        public EventDispatcher(object handler)
        {
            reference = new WeakReference(handler);

            // Maps the message type T of each implemented IHandleEvent<T> to that interface's
            // Handle method; a subscriber that implements none gets an empty map and receives
            // nothing.
            supportedHandlers = (from interfaceType in handler.GetType().GetInterfaces()
                                 where typeof (IHandleEvent).IsAssignableFrom(interfaceType) && interfaceType.IsGenericType
                                 let type = interfaceType.GetGenericArguments()[0]
                                 let method = interfaceType.GetMethod("Handle")
                                 select new {type, method})
                .ToDictionary(p => p.type, p => p.method);
        }

        public bool Matches(object instance)
        {
            return reference.Target == instance;
        }

        public bool Handle(object message)
        {
            object target = reference.Target;
            if (target == null)
            {
                return false;
            }

            foreach (var handler in GetSupportedHandlers(message))
            {
                handler.Invoke(target, new[] { message });
            }

            return true;
        }

        IEnumerable<System.Reflection.MethodInfo> GetSupportedHandlers(object message)
        {
            var messageType = message.GetType();

            // Union removes duplicates, so a handler keyed on the exact message type, which both
            // lookups return, runs only once.
            return
                GetSpecificMethods(messageType)
                   .Union(GetBaseMethods(messageType));
        }

        IEnumerable<System.Reflection.MethodInfo> GetSpecificMethods(Type eventType)
        {
            foreach (var keyValuePair in supportedHandlers.Where(p => p.Key == eventType))
            {
                yield return keyValuePair.Value;
            }
        }

        IEnumerable<System.Reflection.MethodInfo> GetBaseMethods(Type eventType)
        {
            // A key matches if the message type is assignable to it, so a handler declared for a
            // base type or interface also receives derived messages.
            foreach (var keyValuePair in
                 supportedHandlers.Where(p => p.Key.IsAssignableFrom(eventType)))
            {
                yield return keyValuePair.Value;
            }
        }
    }
}
