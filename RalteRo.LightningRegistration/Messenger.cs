using System;
using System.Collections.Generic;

namespace RalteRo.LightningRegistration
{
    /// <summary>
    /// Type-keyed message bus: one handler per exact type, and a publish falls back along the base
    /// classes and then the interfaces.
    /// </summary>
    static class Messenger
    {
        static Dictionary<Type, Func<object, bool>> subscriptions =
                new Dictionary<Type, Func<object, bool>>();

        /**
         * Subscribe to messages of type {objectType}. Only one subscription per type
         * is allowed. The value returned by the action is the result of Publish.
         */
        public static void Subscribe(Type objectType, Func<object, bool> action)
        {
            // Dictionary.Add throws ArgumentException if the type is already subscribed.
            subscriptions.Add(objectType, action);
        }

        public static void Subscribe<T> (Func<T, bool> action)
        {
            subscriptions.Add(typeof(T), (object o) => action((T)o));
        }

        /**
         * Get all superclasses and interfaces of {t}.
         */
        static IEnumerable<Type> _lookupTypes(Type t)
        {
            // Yields from the most derived class up, so a subclass handler takes priority over a
            // base-class handler.
            for (var cls = t; cls.IsClass && cls != typeof(object); cls = cls.BaseType)
                yield return cls;
            // Interfaces come after every class except object, so an interface handler wins only
            // over a catch-all object handler.
            foreach (var i in t.GetInterfaces() ?? new Type[] { })
                yield return i;
            if (t.IsClass)
                yield return typeof(object); // Lowest Action for any class
        }

        /**
         * Find the first subscription in the class hierarchy of {t},
         * according to the _lookupTypes class hierarchy
         */
        static Func<object, bool> _lookup(Type t)
        {
            Func<object, bool> action;
            foreach (var type in _lookupTypes(t))
                if (subscriptions.TryGetValue(type, out action))
                    return action;
            return null;
        }

        /**
         * Publish the specified message to the first subscription found for its type.
         * Returns false if there is no subscription, otherwise the result of its action.
         */
        public static bool Publish(object o)
        {
            // Throws NullReferenceException on a null message.
            var action = _lookup(o.GetType());
            if (action == null)
                return false;
            else
                return action(o);
        }
    }
}
