/*
 * Base for every segment of a chain style. It holds the serialized segment parameters, model
 * (family) parameters and start and end connectors, plus connector placement and optional numeric
 * overrides that are not serialized. Width and Height, like the dimensions of derived segments,
 * return an override when one was set and otherwise convert the parameter's default into internal
 * units. ParameterValueExpressions maps each dimension key, such as Segment.Width, to its internal
 * value with a unit suffix, and FindResolvedFamilyParameters substitutes those values into the
 * model parameter expressions. Derived types extend the map and implement Clone through the copy
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using WelmeRen.Core.Utilities;
using System.ComponentModel.DataAnnotations;
using System.Globalization;


namespace WelmeRen.Core.AssetChaining.Lightweight
{
	public abstract class ChainSegment
	{
		#region Constants

		public const string WIDTH_PARAMETER_NAME = "Width";

		public const string HEIGHT_PARAMETER_NAME = "Height";

		/// <summary>
		/// Keys look like Segment.Width; these are the tokens substituted inside model parameter
		/// expressions.
		/// </summary>
		public const string WIDTH_EXPRESSION = SEGMENT_PARAMETER_LEADING + WIDTH_PARAMETER_NAME;

		public const string HEIGHT_EXPRESSION = SEGMENT_PARAMETER_LEADING + HEIGHT_PARAMETER_NAME;

		public const string SEGMENT_PARAMETER_LEADING = "Segment.";

		public const string MODEL_PARAMETER_LEADING = "Model.";

		protected const string LENGTH_INTERNAL_UNIT_DISPLAY = "ft";

		protected const string ANGULARITY_INTERNAL_UNIT_DISPLAY = "rad";

		protected const string UNITLESS_DISPLAY = "";

		#endregion

		#region Constructors

		protected ChainSegment()
		{
			m_segmentParameters = new Collection<Parameter>();
			m_familyParameters = new Collection<FamilyParameter>();
			m_connectors = new Collection<Connector>();
			IsStandard = false;
		}

		/// <summary>
		/// Deep copy: parameters and connectors are recreated rather than shared, so edits to a
		/// clone's collections or items leave the source alone.
		/// </summary>
		protected ChainSegment(ChainSegment source)
		{
			m_width = source.m_width;
			m_height = source.m_height;
			IsStandard = source.IsStandard;
			FamilyId = source.FamilyId;

			m_segmentParameters = new Collection<Parameter>();
			m_familyParameters = new Collection<FamilyParameter>();
			m_connectors = new Collection<Connector>();

			foreach (var sourceParameter in source.m_segmentParameters)
			{
				m_segmentParameters.Add(new Parameter(sourceParameter));
			}
			foreach (var sourceParameter in source.m_familyParameters)
			{
				m_familyParameters.Add(new FamilyParameter(sourceParameter));
			}
			// Each connector is rebuilt as its own subtype; any connector that is neither a
			// StartConnector nor an EndConnector makes the copy throw.
			foreach (var sourceConnector in source.m_connectors)
			{
				if (sourceConnector is StartConnector startConnector)
				{
					m_connectors.Add(new StartConnector(startConnector));
				}
				else if (sourceConnector is EndConnector endConnector)
				{
					m_connectors.Add(new EndConnector(endConnector));
				}
				else
				{
					throw new InvalidOperationException("connector");
				}
			}
		}

		public abstract ChainSegment Clone();

		#endregion

		#region Properties

		[XmlAttribute("family_id")]
		public string FamilyId
		{
			get;
			set;
		}

		[XmlArray("SegmentParameters")]
		[XmlArrayItem("SegmentParameter", typeof(Parameter))]
		public Collection<Parameter> SegmentParameters
		{
			get
			{
				return m_segmentParameters;
			}
		}

		/// <summary>
		/// The element name picks the subtype on deserialization, which is what lets StartConnector
		/// and EndConnector below find their entry.
		/// </summary>
		[XmlArray("Connectors")]
		[XmlArrayItem("StartConnector", typeof(StartConnector))]
		[XmlArrayItem("EndConnector", typeof(EndConnector))]
		public Collection<Connector> Connectors
		{
			get
			{
				return m_connectors;
			}
		}

		[XmlArray("ModelParameters")]
		[XmlArrayItem("ModelParameter", typeof(FamilyParameter))]
		public Collection<FamilyParameter> FamilyParameters
		{
			get
			{
				return m_familyParameters;
			}
		}

		[XmlIgnore]
		public Parameter WidthParameter
		{
			get
			{
				return m_segmentParameters.Where(parameter => parameter.Name == WIDTH_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Parameter HeightParameter
		{
			get
			{
				return m_segmentParameters.Where(parameter => parameter.Name == HEIGHT_PARAMETER_NAME).Single();
			}
		}

		[XmlIgnore]
		public Connector StartConnector
		{
			get
			{
				// Single throws unless the list holds exactly one StartConnector; EndConnector
				// below has the same rule.
				return m_connectors.Where(connector => connector is StartConnector).Single();
			}
		}

		/// <summary>
		/// Placement values are set at run time and are neither serialized nor copied by the copy
		/// constructor.
		/// </summary>
		[XmlIgnore]
		public Point3D StartConnectorLocation
		{
			get;
			set;
		}

		[XmlIgnore]
		public Vector3D StartConnectorDirection
		{
			get;
			set;
		}

		[XmlIgnore]
		public Connector EndConnector
		{
			get
			{
				return m_connectors.Where(connector => connector is EndConnector).Single();
			}
		}

		[XmlIgnore]
		public Point3D EndConnectorLocation
		{
			get;
			set;
		}

		[XmlIgnore]
		public Vector3D EndConnectorDirection
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool IsStandard
		{
			get;
			set;
		}

		[XmlIgnore]
		public double Width
		{
			get
			{
				// An explicit override wins; otherwise the Width parameter's default value is
				// converted from its own length unit, which throws if there is not exactly one
				// Width parameter.
				if (m_width.HasValue)
				{
					return m_width.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(WidthParameter.Value, FactoryUnits.GetLengthUnitByShortName(WidthParameter.Unit));
			}
			set
			{
				m_width = value;
			}
		}

		[XmlIgnore]
		public double Height
		{
			get
			{
				if (m_height.HasValue)
				{
					return m_height.Value;
				}

				return PropertyUnitConverter.ConvertToInternalValue(HeightParameter.Value, FactoryUnits.GetLengthUnitByShortName(HeightParameter.Unit));
			}
			set
			{
				m_height = value;
			}
		}

		[XmlIgnore]
		public virtual Dictionary<string, string> ParameterValueExpressions
		{
			get
			{
				// Builds a new dictionary on each call, so derived overrides can add their keys to
				// it freely. Values use the invariant culture, so a width of 2.5 gives "2.5ft".
				return new Dictionary<string, string>
				{
					{ WIDTH_EXPRESSION, Width.ToString(CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY },
					{ HEIGHT_EXPRESSION, Height.ToString(CultureInfo.InvariantCulture) + LENGTH_INTERNAL_UNIT_DISPLAY }
				};
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns one resolved copy per distinct model parameter name, keeping only the first
		/// occurrence of a duplicate name. In each expression, every key from
		/// ParameterValueExpressions is replaced by its value, so "Segment.Width*2" with width 3
		/// becomes "3ft*2". The copies are plain Parameter objects, and the stored model parameters
		/// are left unchanged.
		/// </summary>
		public IEnumerable<Parameter> FindResolvedFamilyParameters()
		{
			// Read once, because each access rebuilds the map and re-evaluates every dimension.
			var parameterValueExpressions = ParameterValueExpressions;
			List<Parameter> resolvedFamilyDictionaryParameters = new List<Parameter>();
			List<String> visitedFamilyDictionaryParameterName = new List<string>();
			foreach (var familyDictionaryParameter in FamilyParameters)
			{
				if (visitedFamilyDictionaryParameterName.Contains(familyDictionaryParameter.Name))
				{
					continue;
				}
				visitedFamilyDictionaryParameterName.Add(familyDictionaryParameter.Name);
				string familyDictionaryParameterExpression = familyDictionaryParameter.Expression;
				foreach (var parameterValueExpression in parameterValueExpressions)
				{
					familyDictionaryParameterExpression = familyDictionaryParameterExpression.Replace(parameterValueExpression.Key, parameterValueExpression.Value);
				}
				var resolvedDictionaryParameter = new Parameter(familyDictionaryParameter);
				resolvedDictionaryParameter.Expression = familyDictionaryParameterExpression;
				resolvedFamilyDictionaryParameters.Add(resolvedDictionaryParameter);
			}

			return resolvedFamilyDictionaryParameters;
		}

		/// <summary>
		/// Exchange connector, if this is arc turn segment, switch clockwise to counterclockwise.
		/// </summary>
		protected void ExchangeConnector()
		{
			// Both names are read before either is written; otherwise the second assignment would
			// copy back the value just set.
			var startConnectorFamilyConnector = StartConnector.FamilyConnector;
			var endConnectorFamilyConnector = EndConnector.FamilyConnector;
			StartConnector.FamilyConnector = endConnectorFamilyConnector;
			EndConnector.FamilyConnector = startConnectorFamilyConnector;
		}

		#endregion

		#region Fields

		private Collection<Parameter> m_segmentParameters;

		private Collection<FamilyParameter> m_familyParameters;

		private Collection<Connector> m_connectors;

		private double? m_width;

		private double? m_height;

		#endregion
	}
}
