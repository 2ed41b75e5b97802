/*
 * Abstract base for event groups. Each group supplies an identifier for EventService lookups and
 * uses the protected helpers to add and remove handlers on its own delegate fields.
 */
using System;


namespace WelmeRen.Core.Events {

    public abstract class CoreEvents {
        public abstract string UniqueIdentifier { get; }

        protected Delegate IncrementListeners(Delegate existingListeners, Delegate newListener) {
            return Delegate.Combine(existingListeners, newListener);
        }

        protected Delegate DecrementListeners(Delegate existingListeners, Delegate oldListener) {
            if (existingListeners != null)
                return Delegate.Remove(existingListeners, oldListener);
            else
                return null;
        }
    }


}
