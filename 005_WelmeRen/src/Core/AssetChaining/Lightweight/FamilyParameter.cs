/*
 * Model parameter read from ModelParameter elements; it adds nothing to Parameter except its type.
 */
namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public class FamilyParameter : Parameter
	{
		#region Constructors

		public FamilyParameter()
			: base()
		{
		}

		public FamilyParameter(FamilyParameter source)
			: base(source)
		{
		}

		#endregion
	}
}
