using System;

namespace Torrimex.Obdatra.EventMediatorInterface
{
    /// <summary>
    /// Base of the events published through the event mediator
    /// </summary>
    public abstract class PublishableEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Marks a method that the event mediator calls with published events of a type
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(Type eventType)
        {
            EventType = eventType;
        }

        public Type EventType { get; private set; }
    }
}
