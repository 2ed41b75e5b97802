/*
 * Abstract base for chain segments. It holds segment parameters, family parameters and typed
 * start/end connectors, and its copy constructor lets subclasses implement Clone as a deep copy of
 * those lists. Width and Height return an explicitly set value if one exists, and otherwise the
 * InternalValue of the parameter with that name. ParameterValueExpressions turns the current sizes
 * into "Segment.X" tokens. FindResolvedFamilyParameters then substitutes those tokens into each
 * family parameter's expression. Subclasses extend the token dictionary by calling the base getter
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.AssetService.Objects;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// Describes common properties of a certain type of chaining segment
	/// </summary>
	public abstract class ChainSegment
	{
		#region Construction member

		/// <summary>
		/// All lists start empty so that XmlSerializer can add to them; IsStandard starts false.
		/// </summary>
		protected ChainSegment()
		{
			m_segmentParameters = new Collection<Parameter>();
			m_familyParameters = new Collection<FamilyParameter>();
			m_connectors = new Collection<Connector>();
			IsStandard = false;
		}

		/// <summary>
		/// Copies the override fields and IsStandard. It rebuilds every parameter and connector
		/// through its own copy constructor. The connector location and direction properties are
		/// not copied and keep their defaults.
		/// </summary>
		protected ChainSegment(ChainSegment source)
		{
			FamilyId = source.FamilyId;
			Family = source.Family;

			// Assigned to the field directly, so the Variant setter's loop over the parameters
			// does not run here.
			m_variant = source.m_variant;
			m_width = source.m_width;
			m_height = source.m_height;

			IsStandard = source.IsStandard;

			m_segmentParameters = new Collection<Parameter>();
			m_familyParameters = new Collection<FamilyParameter>();
			m_connectors = new Collection<Connector>();

			foreach (Parameter srcSegmentParameter in source.m_segmentParameters)
			{
				m_segmentParameters.Add(new Parameter(srcSegmentParameter));
			}

			foreach (FamilyParameter srcFamilyParameter in source.m_familyParameters)
			{
				m_familyParameters.Add(new FamilyParameter(srcFamilyParameter));
			}

			// Each connector is rebuilt through its concrete type's copy constructor, so it stays
			// a StartConnector or an EndConnector. The StartConnector and EndConnector properties
			// depend on that. Any other connector type throws.
			foreach (Connector sourceConnector in source.m_connectors)
			{
				StartConnector startConnector = sourceConnector as StartConnector;
				EndConnector endConnector = sourceConnector as EndConnector;

				if (startConnector != null)
				{
					m_connectors.Add(new StartConnector(startConnector));
				}
				else if (endConnector != null)
				{
					m_connectors.Add(new EndConnector(endConnector));
				}
				else
				{
					throw new InvalidOperationException("connector");
				}
			}
		}

		#endregion

		#region Public properties

		[XmlAttribute("family_id")]
		public Guid FamilyId { get; set; }

		[XmlArray("SegmentParameters")]
		[XmlArrayItem("SegmentParameter", typeof(Parameter))]
		public Collection<Parameter> SegmentParameters
		{
			get { return m_segmentParameters; }
		}

		/// <summary>
		/// The two item names let XmlSerializer write and read each connector as a StartConnector
		/// or EndConnector element, which keeps its subtype.
		/// </summary>
		[XmlArray("Connectors")]
		[XmlArrayItem("StartConnector", typeof(StartConnector))]
		[XmlArrayItem("EndConnector", typeof(EndConnector))]
		public Collection<Connector> Connectors
		{
			get { return m_connectors; }
		}

		/// <summary>
		/// The XML element is named ModelParameters, even though the property is FamilyParameters.
		/// </summary>
		[XmlArray("ModelParameters")]
		[XmlArrayItem("ModelParameter", typeof(FamilyParameter))]
		public Collection<FamilyParameter> FamilyParameters
		{
			get { return m_familyParameters; }
		}

		[XmlIgnore]
		public Parameter WidthParameter
		{
			get
			{
				// Single throws InvalidOperationException unless exactly one segment parameter is
				// named "Width".
				return m_segmentParameters.Where(parameter => parameter.Name == ChainSegment.WIDTH_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Parameter HeightParameter
		{
			get
			{
				return m_segmentParameters.Where(parameter => parameter.Name == ChainSegment.HEIGHT_PARAMETER_NAME).Single();
			}
		}

		/// <summary>
		/// Prefix shared by the token keys that ParameterValueExpressions emits.
		/// </summary>
		protected const string SEGMENT_PARAMETER_LEADING = "Segment.";

		/// <summary>
		/// Gets start connector
		/// </summary>
		[XmlIgnore]
		public Connector StartConnector
		{
			get
			{
				// Single requires exactly one StartConnector among the connectors; zero or several
				// throw.
				return m_connectors.Where(connector => connector is StartConnector).Single();
			}
		}

		/// <summary>
		/// Gets location of start point
		/// </summary>
		[XmlIgnore]
		public Point3D StartConnectorLocation { get; set; }

		/// <summary>
		/// Gets orientation of start point
		/// </summary>
		[XmlIgnore]
		public Vector3D StartConnectorDirection { get; set; }

		/// <summary>
		/// Gets end connection of connectable segment
		/// </summary>
		[XmlIgnore]
		public Connector EndConnector
		{
			get
			{
				return m_connectors.Where(connector => connector is EndConnector).Single();
			}
		}

		/// <summary>
		/// Gets location of end connector
		/// </summary>
		[XmlIgnore]
		public Point3D EndConnectorLocation { get; set; }

		/// <summary>
		/// Gets orientation of end connector
		/// </summary>
		[XmlIgnore]
		public Vector3D EndConnectorDirection { get; set; }

		[XmlIgnore]
		public Variant Variant
		{
			get
			{
				return m_variant;
			}

			// Every segment parameter receives the same variant. Setting null, as the style does
			// when it clears route info, clears it on each parameter.
			set
			{
				m_variant = value;

				// Pass the variant on to every segment parameter
				foreach (Parameter segmentParameter in this.SegmentParameters)
				{
					segmentParameter.Variant = value;
				}
			}
		}

		/// <summary>
		/// Gets family of chaining segment
		/// </summary>
		/// <remarks>
		/// Predefined chain style does not have this property being populated, which
		/// is done when a chain route is assigned to the style.
		/// </remarks>
		[XmlIgnore]
		public Family Family { get; set; }

		[XmlIgnore]
		public bool IsStandard { get; set; }

		/// <summary>
		/// Gets width parameter of chaining segment
		/// </summary>
		[XmlIgnore]
		public double Width
		{
			// If an override is set, it wins. Otherwise the value comes from the "Width"
			// parameter. For example, with no override and a parameter InternalValue of 300 it
			// returns 300; after Width = 250 it returns 250. The property cannot set the override
			// back to null.
			get
			{
				if (m_width.HasValue)
				{
					return m_width.Value;
				}

				return this.WidthParameter.InternalValue;
			}

			set
			{
				m_width = value;
			}
		}

		/// <summary>
		/// Gets height parameter of chaining segment
		/// </summary>
		[XmlIgnore]
		public double Height
		{
			get
			{
				if (m_height.HasValue)
				{
					return m_height.Value;
				}

				return this.HeightParameter.InternalValue;
			}

			set
			{
				m_height = value;
			}
		}
		
		#endregion

		#region Private members

		private const string WIDTH_PARAMETER_NAME = "Width";

		private const string HEIGHT_PARAMETER_NAME = "Height";

		private Collection<Parameter> m_segmentParameters;

		private Collection<FamilyParameter> m_familyParameters;

		private Collection<Connector> m_connectors;

		private Variant m_variant;

		/// <summary>
		/// Null means no override has been set, so the matching parameter supplies the value.
		/// </summary>
		private double? m_height;

		private double? m_width;

		#endregion

		/// <summary>
		/// Clone segment instance
		/// </summary>
		/// <returns>Clone segment</returns>
		public abstract ChainSegment Clone();

		/// <summary>
		/// Builds a new dictionary on every call, so overrides can Add their own keys to the base
		/// result. Invariant culture writes 1.5 as "1.5" in any locale. Add throws on a duplicate
		/// key.
		/// </summary>
		[XmlIgnore]
		public virtual Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("Segment.Width",
								this.Width.ToString(CultureInfo.InvariantCulture));
				parameters.Add("Segment.Height",
								this.Height.ToString(CultureInfo.InvariantCulture));

				return parameters;
			}
		}

		/// <summary>
		/// For each family parameter, replaces every token key in its expression with the current
		/// value. For example, with Width 300 the expression "Segment.Width/2" becomes "300/2". The
		/// result is returned as new Parameter objects. A family parameter whose name has already
		/// been seen is skipped and raises Debug.Assert, so only the first one with each name is
		/// kept.
		/// </summary>
		public IEnumerable<Parameter> FindResolvedFamilyParameters()
		{
			Dictionary<string, string> parameters = this.ParameterValueExpressions;

			List<Parameter> resolvedParameters = new List<Parameter>();

			List<string> names = new List<string>();

			// Resolve expression
			foreach (FamilyParameter familyParameter in this.FamilyParameters)
			{
				if (!names.Contains(familyParameter.Name))
				{
					names.Add(familyParameter.Name);

					string expression = familyParameter.Expression;
					foreach (KeyValuePair<string, string> item in parameters)
					{
						expression = expression.Replace(item.Key, item.Value);
					}

					// Clone segment paramter instance with resolved expression value
					Parameter resultParameter = new Parameter(familyParameter);
					resultParameter.Expression = expression;

					resolvedParameters.Add(resultParameter);
				}
				else
				{
					//
					// Invalid condition. Same name had been found
					//
					Debug.Assert(false);
				}
			}

			return resolvedParameters;
		}
	}

	/// <summary>
	/// Base connector that carries only the family connector name; its subclass type marks which
	/// end it is.
	/// </summary>
	public class Connector
	{
		public Connector()
		{

		}

		public Connector(Connector source)
		{
			FamilyConnector = source.FamilyConnector;
		}

		#region

		[XmlAttribute("family_connector")]
		public string FamilyConnector { get; set; }

		#endregion
	}

	/// <summary>
	/// Marks the start end; ChainSegment.StartConnector finds it by type alone.
	/// </summary>
	public class StartConnector : Connector
	{
		public StartConnector()
		{

		}

		public StartConnector(StartConnector source)
			: base(source)
		{
		}
	}

	/// <summary>
	/// Marks the end side; ChainSegment.EndConnector finds it by type alone.
	/// </summary>
	public class EndConnector : Connector
	{
		public EndConnector()
		{

		}
		
		public EndConnector(EndConnector source) 
			: base(source)
		{

		}
	}
}
