/*
 * Keeps, for each asset family, the variant ID chosen in each host application, and stores the
 * whole set in an XML file through ActiveAssetsSerializer. Each public static call loads the file
 * again, looks up or changes the entry for the family, and saves the result where it changed
 * something. The static CurrentAppType picks which application's element is read or written, so
 * callers set it before using these methods. A family entry holds one element per application
 * type, and each element carries one variant ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.ServiceModel;

using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Main;

namespace WelmeRen.Core.AssetService.Objects
{

	public class ActiveVariants
	{
		public ActiveVariants()
		{
		}

		public const string APP_TYPE_INVENTOR = "Inventor";
		public const string APP_TYPE_AUTOCAD = "AutoCAD";

		static ActiveVariants()
		{
			CurrentAppType = string.Empty;
		}

		/// <summary>
		/// Static, so it is shared by every instance and every call. Family lookups match it
		/// exactly against each element's ApplicationType, and the APP_TYPE_ constants above are
		/// the values it is meant to hold.
		/// </summary>
		public static string CurrentAppType { get; set; }

		private List<ActiveVariant> m_Variants = new List<ActiveVariant>();

		/// <summary>
		/// XmlElement on a list makes XmlSerializer write each item as a repeated ActiveVariant
		/// element, with no wrapping list element around them.
		/// </summary>
		[XmlElement("ActiveVariant")]
		public List<ActiveVariant> Variants
		{
			get { return m_Variants; }
			set { m_Variants = value; }
		}

		/// <summary>
		/// Retrieves the active variant (if its corresponding application app is the current application)
		/// </summary>
		private Guid? _GetActiveVariantID( Guid familyId )
		{
			// Returns null both when the family is absent and when the family has no element for
			// CurrentAppType.
			ActiveVariant activeVariant = Variants.FirstOrDefault( p => p.FamilyId == familyId );
			if( activeVariant != null )
			{
				ActiveVariantElement activeVariantElement = activeVariant.Elements.FirstOrDefault( q => q.ApplicationType == CurrentAppType );
				if( activeVariantElement != null )
					return activeVariantElement.VariantID;
			}

			return null;
		}

		private bool IsActiveVariantExist( Guid familyId )
		{
			ActiveVariant activeVariant = GetActiveVariant( familyId );
			if( activeVariant == null )
				return false;

			return activeVariant.Elements.Any( e => e.ApplicationType == CurrentAppType );
		}

		private ActiveVariant GetActiveVariant( Guid familyId )
		{
			return Variants.FirstOrDefault( p => p.FamilyId == familyId );
		}

		private ActiveVariantElement GetActiveVariantElement( Guid familyId )
		{
			ActiveVariant activeVariant = GetActiveVariant( familyId );
			if( activeVariant == null )
				return null;

			return activeVariant.Elements.FirstOrDefault( q => q.ApplicationType == CurrentAppType );
		}
		// Update an active variant (for an existing family id)
		private bool _UpdateActiveVariant( Guid familyId, Guid variantId )
		{
			if( !IsActiveVariantExist( familyId ) )
				return false;

			// The IsActiveVariantExist check above makes sure this lookup returns an element, so
			// the dereference cannot see null.
			GetActiveVariantElement( familyId ).VariantID = variantId;

			return true;
		}

		// Create a new active variant (for a new family id)
		private bool AddActiveVariant( Guid familyId, Guid variantId )
		{
			if( IsActiveVariantExist( familyId ) )
				return false;

			ActiveVariant activeVariant = new ActiveVariant( familyId );
			activeVariant.Elements.Add( new ActiveVariantElement( variantId, CurrentAppType ) );

			Variants.Add( activeVariant );
			return true;
		}

		private bool IsFamilyExist( Guid familyId )
		{
			return Variants.Any( p => p.FamilyId == familyId );
		}
		/// <summary>
		/// Create() will try to load the active variants from file if it exists
		/// </summary>
		private static ActiveVariants Create()
		{
			return Create( false );
		}

		private static ActiveVariants Create( bool createIfDoesntExist )
		{
			// try to load it from the xml file
			ActiveVariants activeVariants = ActiveAssetsSerializer.LoadActiveVariantsFromXml();
			// With createIfDoesntExist false, a missing or unreadable file gives null, and callers
			// must check for it.
			if( ( activeVariants == null ) && createIfDoesntExist )
			{
				activeVariants = new ActiveVariants();
			}

			return activeVariants;
		}

		public static Guid? GetActiveVariantID( Guid familyID )
		{
			// No instance is cached, so every lookup reads the XML file again.
			ActiveVariants activeVariants = ActiveVariants.Create();

			if( activeVariants == null )
				return null;

			return activeVariants._GetActiveVariantID( familyID );
		}
		/// <summary>
		/// Create/Update the active variants record for the current application in a xml file.
		/// </summary>
		public static void UpdateActiveVariant( Guid familyId, Guid activeVtID )
		{
			// Passing true means the result is never null, so an empty collection is created when
			// no file exists yet.
			ActiveVariants activeVariants = ActiveVariants.Create( true );
			// There are three cases: the family has an element for this application, so its ID is
			// overwritten; the family exists only for other applications, so an element is
			// appended; or the family is new, so an entry holding one element is added.
			if( activeVariants.IsFamilyExist( familyId ) )
			{
				ActiveVariant activeVariant = activeVariants.Variants.FirstOrDefault( p => p.FamilyId == familyId );

				if( activeVariants.IsActiveVariantExist( familyId ) )
				{
					ActiveVariantElement activeVariantElement = activeVariant.Elements.FirstOrDefault( q => q.ApplicationType == CurrentAppType );
					activeVariantElement.VariantID = activeVtID;
				}
				else
				{
					ActiveVariantElement activeVariantElement = new ActiveVariantElement( activeVtID, CurrentAppType );
					activeVariant.Elements.Add( activeVariantElement );
				}
			}
			else
			{
				ActiveVariant activeVariant = new ActiveVariant( familyId );
				ActiveVariantElement activeVariantElement = new ActiveVariantElement( activeVtID, CurrentAppType );

				activeVariant.Elements.Add( activeVariantElement );
				activeVariants.Variants.Add( activeVariant );
			}

			ActiveAssetsSerializer.SaveActiveVariantsToXml( activeVariants );
		}

		public static void RemoveActiveVariant( Guid familyId, Guid activeVtID )
		{
			ActiveVariants activeVariants = ActiveVariants.Create();
			if( activeVariants == null )
				return;

			if( !activeVariants.IsFamilyExist( familyId ) )
				return;

			ActiveVariant activeVariant = activeVariants.Variants.FirstOrDefault( p => p.FamilyId == familyId );
			// Removes the whole family entry, along with the elements of every application type.
			// Nothing is saved when there is no file or the family is absent.
			activeVariants.Variants.Remove( activeVariant );

			ActiveAssetsSerializer.SaveActiveVariantsToXml( activeVariants );
		}

		public bool Equals( ActiveVariants otherVariants )
		{
			// The comparison depends on order: lists that hold the same families in a different
			// order compare unequal.
			if( this.Variants.Count != otherVariants.Variants.Count )
				return false;

			for( int i = 0; i < this.Variants.Count; i++ )
			{
				ActiveVariant thisVariant = this.Variants[i];
				ActiveVariant otherVariant = otherVariants.Variants[i];

				if( !thisVariant.Equals( otherVariant ) )
					return false;
			}

			return true;
		}
	}
}
