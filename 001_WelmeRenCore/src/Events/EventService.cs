/*
 * Registry of event groups keyed by identifier string. Add rejects a null group and a duplicate
 * identifier. The indexer returns null for an unknown key, and its setter adds or replaces an
 * entry without either check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.Events {

    public sealed class EventService {
        public void Add(CoreEvents events) {
            if (events == null)
                throw new ArgumentNullException("events");

            // Dictionary.Add throws ArgumentException when the identifier is already registered.
            m_events.Add(events.UniqueIdentifier, events);
        }

        public CoreEvents this[string uniqueIdentifier] {
            get {
                CoreEvents events;
                if (!m_events.TryGetValue(uniqueIdentifier, out events))
                    return null;
                return events;
            }

            set {
                m_events[uniqueIdentifier] = value;
            }
        }

        private readonly Dictionary<string, CoreEvents> m_events = new Dictionary<string, CoreEvents>();
    }

}
