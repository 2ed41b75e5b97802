/*
 * Declares an ApplicationException subclass with the three usual constructors.
 */
using System;

namespace WelmeRen.Core.Data.Exceptions
{
	
	public class FactoryDataModelException : ApplicationException
	{
		public FactoryDataModelException()
		{
		}

		public FactoryDataModelException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the causing exception as InnerException so its stack trace is not lost.
		/// </summary>
		public FactoryDataModelException(string message, Exception inner) : base(message, inner)
		{
		}

	}   //end of  exception
}
