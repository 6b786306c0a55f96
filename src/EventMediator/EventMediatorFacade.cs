/*
 * Keeps one process-wide list of registrations, each a subscriber, one of its methods and an event
 * type. Subscribe finds the marked methods by reflection and adds one registration per attribute.
 * Publish copies the list under the lock and then invokes the handlers outside it, so a handler
 * may subscribe or unsubscribe without deadlock, and such a change takes effect from the next
 * publish. Arguments decides whether a handler gets the event itself or values read from its
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediator
{
    /// <summary>
    /// In-process publish/subscribe. A subscriber's methods marked [EventHandler(typeof(X))] are called, synchronously,
    /// with each published X: a single parameter of X's type gets the event itself, otherwise each parameter gets
    /// the event's property of the same name.
    /// </summary>
    public static class EventMediatorFacade
    {
        private static readonly List<Handler> _Handlers = new List<Handler>();

        public static void Subscribe(object subscriber)
        {
            // Instance methods only, public or not; private methods declared on a base class are
            // not returned by this search.
            foreach (MethodInfo method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Two attributes on one method give two registrations, and subscribing the same
                // object twice also doubles them, so such a handler runs twice for each event.
                foreach (EventHandlerAttribute attribute in method.GetCustomAttributes<EventHandlerAttribute>())
                {
                    lock (_Handlers)
                    {
                        _Handlers.Add(new Handler(subscriber, method, attribute.EventType));
                    }
                }
            }
        }

        public static void Unsubscribe(object subscriber)
        {
            lock (_Handlers)
            {
                // Compares by reference and removes every registration of that subscriber at once.
                _Handlers.RemoveAll(handler => handler.Subscriber == subscriber);
            }
        }

        public static void Publish(PublishableEventArgs args)
        {
            Handler[] handlers;
            lock (_Handlers)
            {
                handlers = _Handlers.ToArray();
            }
            foreach (Handler handler in handlers)
            {
                // The type test also accepts derived events, so a handler registered for
                // PublishableEventArgs receives every published event.
                if (handler.EventType.IsInstanceOfType(args))
                {
                    // An exception thrown by a handler arrives wrapped in
                    // TargetInvocationException, reaches the publisher, and the remaining handlers
                    // are not called.
                    handler.Method.Invoke(handler.Subscriber, Arguments(handler.Method.GetParameters(), args));
                }
            }
        }

        private static object[] Arguments(ParameterInfo[] parameters, PublishableEventArgs args)
        {
            if (parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(args))
            {
                return new object[] { args };
            }
            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // The name match ignores case, so a parameter named channelID reads the ChannelID
                // property; the value is passed unconverted, and a type mismatch makes Invoke
                // throw.
                PropertyInfo property = args.GetType().GetProperty(parameters[i].Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    // Thrown before this handler runs; handlers earlier in the list have already
                    // been called.
                    throw new ArgumentException(string.Format("{0} has no property for parameter {1}", args.GetType().Name, parameters[i].Name));
                }
                arguments[i] = property.GetValue(args);
            }
            return arguments;
        }

        private class Handler
        {
            internal Handler(object subscriber, MethodInfo method, Type eventType)
            {
                Subscriber = subscriber;
                Method = method;
                EventType = eventType;
            }

            internal object Subscriber { get; private set; }
            internal MethodInfo Method { get; private set; }
            internal Type EventType { get; private set; }
        }
    }
}
