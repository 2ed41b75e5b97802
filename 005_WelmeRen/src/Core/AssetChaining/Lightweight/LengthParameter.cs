/*
 * A length parameter whose InternalValue always throws NotSupportedException; all other Parameter
 * members are inherited unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class LengthParameter : Parameter
	{
		#region Properties

		public override double InternalValue
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		#endregion
	}
}
