using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace WelmeRen.Utils.Wpf.MvvmFoundation
{
    /// <summary>
    /// This class allows one Object to send a message to another 
    /// Object when the two Objects otherwise have no link to each other.  
    /// Sample:
    ///     Messenger [messenger]
	///     [messenger].Register("SomeMessageA", this, ReceiveMessage);
	///     [messenger].NotifyColleagues("SomeMessageA", dATA)
	///     private void ReceiveMessage(dATA dATA) {}
    /// </summary>
	public class Messenger
	{
		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		public void Register(
			string messageName
			, System.Action callback)
		{
			// With no source given, the registration holds no source reference and is meant for
			// notifications sent without a source.
			Register(messageName, null, callback);
		}

		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		public void Register(
			string messageName
			, object source
			, System.Action callback)
		{
			// A null parameter-type array later makes the delegate type a plain System.Action.
			Register(messageName, source, callback, null);
		}

		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		public void Register<T>(
			string messageName
			, System.Action<T> callback)
		{
			// The recorded type lets the callback be rebuilt as Action<T> and lets notifications
			// check the argument count.
			Register(messageName, null, callback, new System.Type[] { typeof(T) });
		}

		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		public void Register<T>(
			string messageName
			, object source
			, System.Action<T> callback)
		{
			Register(messageName, source, callback, new System.Type[] { typeof(T) });
		}

		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		public void Register<T1, T2>(
			string messageName
			, object source
			, System.Action<T1, T2> callback)
		{
			Register(messageName, source, callback, new System.Type[] { typeof(T1), typeof(T2) });
		}

		/// <summary>
		/// Registers a callback for the specified message and its source
		/// </summary>
		/// <param name="message">the message name </param>
		/// <param name="source">the source object you are looking</param>
		/// <param name="callback">passing method call back of listener object</param>
		private void Register(
			string messageName
			, object source
			, System.Delegate callback
			, System.Type[] parameterTypes)
		{
			// An empty name is rejected the same way as null.
			if(messageName == null || messageName == string.Empty)
			{
				throw new ArgumentException("'messageName' cannot be null or empty.");
			}
			if(callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			// Only the callback's Target and MethodInfo are kept, not the delegate, so the
			// listener object is referenced weakly; a static method has a null Target.
			_messageToActionsMap.AddAction(messageName, source, callback.Target, callback.Method, parameterTypes);
		}

		/// <summary>
		/// Verify if the parameter types for a message are identical with the already registered message
		/// It will raise InvalidOperationException only with debug mode, and work when DEBUG flag is set
		/// </summary>
		/// <param name="message"></param>
		/// <param name="parameterTypes"></param>
		[Conditional("DEBUG")]
		void VerifyParameterType(string message, Type[] parameterTypes)
		{
			// Rule checked here: every registration for one message must share the parameter count
			// and types of the first one. Under Conditional("DEBUG"), calls to this method are
			// dropped from builds without DEBUG.
			Type[] parameterTypesRegistered = null;
			if(_messageToActionsMap.TryGetParameterTypes(message, out parameterTypesRegistered))
			{
				// A null array counts as zero parameters, so null against non-null falls to the
				// count mismatch below.
				if(parameterTypesRegistered != null && parameterTypes != null && parameterTypesRegistered.Length == parameterTypes.Length)
				{
					for(int i = 0; i < parameterTypes.Length; ++i)
					{
						Type expectedType = parameterTypesRegistered[i];
						Type currentType = parameterTypes[i];
						if(expectedType.Equals(currentType) == false)
						{
							throw new InvalidOperationException(
								string.Format(CultureInfo.InvariantCulture,
								"The registered action's {0}st parameter type is inconsistent with the previously registered actions for message '{1}'.\n" +
								"Expected: {2}\n" +
								"Adding: {3}",
								i, message, expectedType.FullName, currentType.FullName)
								);
						}
					}
				}
				else if(parameterTypesRegistered != null || parameterTypes != null)
				{
					//We have different parameter count
					throw new TargetParameterCountException(
						string.Format(CultureInfo.InvariantCulture,
						"The registered action has a number of parameters inconsistent with the previously registered actions for message \"{0}\".\n" +
						"Expected: {1}\n" +
						"Adding: {2}",
						message,
						parameterTypesRegistered == null ? 0 : parameterTypesRegistered.Length,
						parameterTypes == null ? 0 : parameterTypes.Length)
						);
				}
			}
		}

		#region NotifyColleagues
		/// <summary>
		/// Notify all registered listeners
		/// </summary>
		/// <param name="messageName">name of message which would basically use as database key to 
		/// look for listener c all back method</param>
		/// <param name="source">the source object which may listen from it</param>
		public void NotifyColleagues(
			String messageName
			, object source
			, object parameter)
		{
			// The argument count is checked only when live listeners exist; with none registered
			// the call does nothing.
			if(string.IsNullOrEmpty(messageName))
			{
				throw new ArgumentNullException("messageName");
			}
			Type[] parameterTypes;
			// The types come from the first registered action, and a count mismatch throws before
			// any listener runs.
			if(_messageToActionsMap.TryGetParameterTypes(messageName, out parameterTypes))
			{
				if(parameterTypes == null || parameterTypes.Length != 1)
				{
					throw new TargetParameterCountException(
						string.Format(CultureInfo.InvariantCulture,
							"Need pass ONE parameter with message '{0}'. Registered action(s) expect it", messageName));
				}
			}

			// GetActions returns a new list built under the lock, so a callback that registers for
			// this message does not alter the list being walked here.
			foreach(Delegate action in _messageToActionsMap.GetActions(messageName, source))
			{
				// DynamicInvoke throws ArgumentException when the argument does not fit the
				// callback's type. It wraps any exception from the callback in
				// TargetInvocationException.
				action.DynamicInvoke(new object[] { parameter });
			}
		}

		/// <summary>
		/// Notify all registered listeners
		/// </summary>
		/// <param name="messageName">name of message which would basically use as database key to
		/// look for listener c all back method</param>
		public void NotifyColleagues(
			String messageName
			, object source
			, object parameter1
			, object parameter2)
		{
			if(string.IsNullOrEmpty(messageName))
			{
				throw new ArgumentNullException("messageName");
			}
			Type[] parameterTypes;
			if(_messageToActionsMap.TryGetParameterTypes(messageName, out parameterTypes))
			{
				if(parameterTypes == null || parameterTypes.Length != 2)
				{
					throw new TargetParameterCountException(
						string.Format(CultureInfo.InvariantCulture,
							"Need pass TWO parameter with message '{0}'. Registered action(s) expect it", messageName));
				}
			}

			foreach(Delegate action in _messageToActionsMap.GetActions(messageName, source))
			{
				action.DynamicInvoke(new object[] { parameter1, parameter2 });
			}
		}

		/// <summary>
		/// Notify all registered colleagues.
		/// </summary>
		/// <param name="messageName">name of message which would basically use as database key to 
		/// look for listener c all back method</param>
		public void NotifyColleagues(
			String messageName)
		{
			// A null source matches every listener of the message.
			this.NotifyColleagues(messageName, null);
		}

		/// <summary>
		/// Notify all registered colleagues. <I>[Note: Must pass one or more parameters to the collleagues]</I>
		/// </summary>
		/// <param name="messageName">name of message which would basically use as database key to
		/// look for listener c all back method</param>
		public void NotifyColleagues(
			String messageName
			, Object source)
		{
			if(string.IsNullOrEmpty(messageName))
			{
				throw new ArgumentNullException("messageName");
			}

			Type[] parameterTypes;
			// A parameterless notification is refused when listeners expect arguments; no
			// listeners, or parameterless ones, pass.
			if(_messageToActionsMap.TryGetParameterTypes(messageName, out parameterTypes)
				&& parameterTypes != null && parameterTypes.Length > 0)
			{
				throw new TargetParameterCountException(
						"Must pass one or more parameters with this message. Registered action(s) expect them.");
			}

			foreach(Delegate action in _messageToActionsMap.GetActions(messageName, source))
			{
				// The empty argument array matches the System.Action delegate built for
				// parameterless registrations.
				action.DynamicInvoke(new object[] { });
			}
		}
		#endregion NotifyColleagues

		#region Private routines
		/// <summary>
		/// Listeners hear only messages sent through the same Messenger instance.
		/// </summary>
		readonly MessageToActionsMap _messageToActionsMap = new MessageToActionsMap();
		#endregion
		#region MessageToActionsMap nested class
		/// <summary>
		/// This class is an implementation of a collection of WeakActions 
		/// that are mapped to Message strings.
		/// </summary>
		class MessageToActionsMap
		{
			#region Constructor
			internal MessageToActionsMap()
			{ }
			#endregion

			/// <summary>
			/// Adds an action to the list.
			/// </summary>
			/// <param name="message">Message to map the action to.</param>
			/// <param name="target">Action's target.</param>
			/// <param name="method">Method to execute.</param>
			internal void AddAction(string message
				, object source
				, object target
				, MethodInfo method
				, Type[] actionParamsTypes)
			{
				if(message == null)
				{
					throw new ArgumentNullException("message");
				}
				if(method == null)
				{
					throw new ArgumentNullException("method");
				}

				// All reads and writes of _map take this lock, so registration and notification
				// may come from different threads.
				lock(_map)
				{
					if(_map.ContainsKey(message) == false)
					{
						// Add a brand new collection of WeakActions 
						// in case we don't have one.
						_map[message] = new List<WeakAction>();
					}

					// Add the passed in target and MethodInfo object to the 
					// collection. We will compile the Action when needed.
					_map[message].Add(new WeakAction(source, target, method, actionParamsTypes));
				}
			}

			/// <summary>
			/// Gets the list of actions assouciated with a message
			/// </summary>
			/// <param name="message">The messages used as a collection key.</param>
			/// <returns>A list of actions</returns>
			internal IEnumerable<Delegate> GetActions(string message, object source)
			{
				if(message == null)
				{
					throw new ArgumentNullException("message");
				}

				List<Delegate> actions;

				lock(_map)
				{
					if(_map.ContainsKey(message) == false)
					{
						// We don't have any action for this message.  So we return an empty array.
						return new Delegate[0];
					}

					List<WeakAction> weakActions = _map[message];
					actions = new List<Delegate>(weakActions.Count);

					// We need to compile a list of actions to return so iterate 
					// backwards our collection of WeakActions
					for(int i = weakActions.Count - 1; i > -1; --i)
					{
						// Walking from the end lets dead entries be removed inside the loop
						// without shifting the entries still to visit.
						WeakAction weakAction = weakActions[i];

						if(weakAction != null)
						{
							// A null notification source matches all entries; otherwise the
							// registered source must be the same object by reference, and an
							// entry registered without a source is skipped.
							if(source == null || (weakAction.Source != null && weakAction.Source.Target == source))
							{
								// Compile a new MessageDelegate using the target we have stored as 
								// a WeakReference and the MethodInfo object.
								Delegate action = weakAction.CreateAction();
								// CreateAction returns null once the target has been collected;
								// static-method entries never expire.
								if(action != null)
								{
									// Success, we have an action, add it to the return list.
									actions.Add(action);
								}
								else
								{
									// We have a WeakAction opbject that has a null target which 
									// means it has been garbage collected so we can remove it from 
									// the collection.
									weakActions.Remove(weakAction);
								}
							}
						}
					}

					// We could have deleted some dead/dying objects so we need to see 
					// if there are still valid Action objects to send back.  If not, then 
					// we remove the whole collection completely.
					if(weakActions.Count == 0)
					{
						// Once the list is gone, TryGetParameterTypes reports false, so a later
						// registration may use different parameter types.
						_map.Remove(message);
					}
				}

				// The list was filled from the end, so reversing restores registration order: A,
				// B, C are collected as C, B, A and returned as A, B, C.
				actions.Reverse();

				return actions;
			}

			internal bool TryGetParameterTypes(string message, out Type[] parameterTypes)
			{
				if(message == null)
				{
					throw new ArgumentNullException("message");
				}

				bool retVal = false;
				parameterTypes = null;
				List<WeakAction> weakActionsList;
				lock(_map)
				{
					// An empty list is treated as having no registration.
					if(_map.TryGetValue(message, out weakActionsList) && weakActionsList.Count > 0)
					{
						retVal = true;
					}
				}

				// The first entry's types stand for the whole list, since all registrations of a
				// message are expected to share them.
				if(retVal)
				{
					// As we currently supports Action only once the list is created for a given message,
					// it will have always the same parameter type.
					parameterTypes = weakActionsList[0].ParameterTypes;
				}

				return retVal;
			}

			#region Private routines
			/// <summary>
			/// Keys use the default string comparer, so message names are case-sensitive.
			/// </summary>
			readonly Dictionary<string, List<WeakAction>> _map = new Dictionary<string, List<WeakAction>>();
			#endregion
		}
		#endregion MessageToActionsMap nested class

		#region WeakAction nested class

		/// <summary>
		/// This is a simple custom class that allows us to watch when the target 
		/// gets Garbage Collected.  It also provides a method by which we 
		/// can re-construct a Delegate from the object.
		/// </summary>
		class WeakAction
		{
			/// <summary>
			/// This is null for parameterless registrations.
			/// </summary>
			internal readonly Type[] ParameterTypes;

			internal WeakReference Source
			{
				get { return _sourceRef; }
			}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="target">Action's object target.</param>
			/// <param name="method">Action's method to execute.</param>
			internal WeakAction(object source, object target, MethodInfo method, Type[] parameterTypes)
			{
				// Weak references keep neither the source nor the listener alive just because they
				// are registered.
				_sourceRef = source == null ? null : new WeakReference(source);
				_targetRef = target == null ? null : new WeakReference(target);
				_method = method;
				// The delegate type follows the count: none gives Action, one gives Action<T>, two
				// give Action<T1,T2>.
				if(parameterTypes == null || parameterTypes.Length == 0)
				{
					_delegateType = typeof(System.Action);
				}
				else
				{
					switch(parameterTypes.Length)
					{
						case 1:
							_delegateType = typeof(System.Action<>).MakeGenericType(parameterTypes);
							break;
						case 2:
							_delegateType = typeof(System.Action<,>).MakeGenericType(parameterTypes);
							break;
						default:
							break;
					} // End of switch(parameterTypes.Length)
				}
				ParameterTypes = parameterTypes;
			}

			/// <summary>
			/// Creates a Delegate of our delegate type that will call the method on the object.
			/// </summary>
			internal Delegate CreateAction()
			{
				// A null target means a static method, which is bound without an instance.
				if(_targetRef == null)
				{
					return Delegate.CreateDelegate(_delegateType, _method);
				}
				else
				{
					// Any failure to bind yields null, which GetActions treats as a dead entry and
					// removes.
					try
					{
						// Target is read once into a local so the object cannot be collected
						// between the null check and binding.
						object targetObject = _targetRef.Target;
						if(targetObject != null)
						{
							return Delegate.CreateDelegate(_delegateType, targetObject, _method);
						}
					}
					catch
					{ }

					return null;
				}
			}
			#region Private routines

			/// <summary>
			/// Delegate type.
			/// </summary>
			private readonly Type _delegateType;

			/// <summary>
			/// MethodInfo object to perform the action on the target.
			/// </summary>
			private readonly MethodInfo _method;

			/// <summary>
			/// A WeakReference to the target of the Action.
			/// </summary>
			private readonly WeakReference _targetRef;

			private readonly WeakReference _sourceRef;
			#endregion
		}
		#endregion
	}
}
