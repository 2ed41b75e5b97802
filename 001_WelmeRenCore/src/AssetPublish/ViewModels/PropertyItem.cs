/*
 * Represents a tree node with a property name and value and lazily created child nodes. The
 * tooltip joins the name, with a trailing colon added, to the value, and ToString returns only the
 * name.
 */
using System.Collections.ObjectModel;
using WelmeRen.Core.Misc;
using WelmeRen.Utils.Wpf.MvvmFoundation;

namespace WelmeRen.Core.AssetPublish.ViewModels
{

	/// <summary>
	/// A class to hold data for the information tree controls
	/// </summary>
	public class PropertyItem : ObservableObject
	{
		public AssetPropertyType Type { get; set; }

		public string PropertyName { get; set; }

		public string PropertyValue { get; set; }

		public string TooltipFormat => PropertyName.AddTrailingColon() + " " + PropertyValue;

		public override string ToString()
		{
			return PropertyName;
		}

		private ObservableCollection<PropertyItem> m_children;
		/// <summary>
		/// The collection is created on first read, so even checking HasNoChildren allocates an
		/// empty one.
		/// </summary>
		public ObservableCollection<PropertyItem> Children => m_children ?? (m_children = new ObservableCollection<PropertyItem>());

		public bool HasNoChildren => Children.Count == 0;
	}
}
