using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetPublish.Objects
{
    using WelmeRen.Core.Utilities;

    using Inventor;

    /// <summary>
    /// Holds the settings for publishing.
    /// </summary>
    public class PublishSettings
    {
        private string m_sketch;

        /// <summary>
        /// Ctor.
        /// </summary>
        public PublishSettings()
        {
			// Defaults: 2D from view projection, NWC through the external executable, thumbnail
			// from the default view, and a 1.0 inch extrusion.
			IsPublish2D = true;
			GenerateNWCModel = true;
			UsingCreateNWCModelEXE = true;
			Generate2D = WelmeRen.Core.AssetPublish.Objects.Generate2D.FromViewProjection;
			ThumbnailView = AssetPublish.Objects.ThumbnailView.Default;
			ExtrusionHeight = 1.0;
			ExtrusionUnit = LengthUnit.Inch;
			DrawingViewStyle = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
			m_sketch = string.Empty;
			SuppliedDWGPath = string.Empty;
        }

        #region OBSOLETE_PROPS
		/// <summary>
		/// Gets or sets a value indicating whether all 2D should be regenerated from 3D
		/// obsolete since 1.2, use PublishSettings.Generate2D
		/// </summary>
		public bool IsPublish2D
        {
			get;
			set;
        }
        #endregion OBSOLETE_PROPS

        /// <summary>
        /// Gets or sets a value indicating whether generate NetWork Compressed nwc model when publish.
        /// </summary>
        public bool GenerateNWCModel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether using CreateNWCModel.exe to generate the NWC model.
        /// </summary>
        public bool UsingCreateNWCModelEXE
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the design view representation will be used when publishing.
        /// </summary>
		public string DesignViewRepresentation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the positional representation will be used when publishing.
        /// </summary>
		public string PositionalRepresentation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of Level Of Detail (LOD) representation will be used when publishing.
        /// </summary>
		public string LevelOfDetailRepresentation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the drawing view style of the publish.
        /// </summary>
		public DrawingViewStyleEnum DrawingViewStyle
        {
            get;
            set;
        }

        #region OBSOLETE_PROPS
		/// <summary>
		/// Gets or sets a value indicating whether the 2D is generated from sketch.
		/// obsolete since 1.2, use PublishSettings.Generate2D
		/// </summary>
		public bool IsPublishSketch
        {
            get
            {
	            return Generate2D == Generate2D.FromSketch;
            }
            set
            {
	            // Setting false forces FromViewProjection, which also overwrites other modes such
	            // as PreserveExisting.
	            this.Generate2D = value ? Generate2D.FromSketch : Generate2D.FromViewProjection;
            }
        }
	    #endregion OBSOLETE_PROPS

        /// <summary>
        /// Determines how 2D is generated
        /// </summary>
	    public Generate2D Generate2D { get; set; }

		/// <summary>
		/// Gets or sets the property indicating what view orientation will be used to take a snapshot.
		/// </summary>
		public ThumbnailView ThumbnailView { get; set; }

        /// <summary>
        /// Gets or sets the height value of the extrusion feature.
        /// </summary>
        public double ExtrusionHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit of the extrusion feature.
        /// </summary>
        public LengthUnit ExtrusionUnit
        {
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the name of the sketch from which the 2D is generated.
		/// </summary>
        public string Sketch
        {
            get
            {
				// The stored name is kept but hidden in other modes, so switching back to
				// FromSketch brings it back.
				if (this.Generate2D != Generate2D.FromSketch)
					return String.Empty;
                return m_sketch;
            }
			set
			{
				m_sketch = value;
			}
        }

		/// <summary>
		/// Gets or sets the path of 2D DWG.
		/// </summary>
        [XmlIgnore]
        public string SuppliedDWGPath
        {
            get;
            set;
        }

        /// <summary>
        /// Copy to another PublishSettings.
        /// </summary>
        /// <param name="target">The target PublishSettings object.</param>
        public void CopyTo(PublishSettings target)
        {
	        target.IsPublish2D = this.IsPublish2D;
            target.GenerateNWCModel = this.GenerateNWCModel;
            target.UsingCreateNWCModelEXE = this.UsingCreateNWCModelEXE;
            target.DesignViewRepresentation = this.DesignViewRepresentation;
            target.PositionalRepresentation = this.PositionalRepresentation;
            target.LevelOfDetailRepresentation = this.LevelOfDetailRepresentation;
            target.DrawingViewStyle = this.DrawingViewStyle;
            target.Generate2D = this.Generate2D;
            // Copies the getter value, so the target's sketch is emptied when this instance is not
            // in FromSketch mode.
            target.Sketch = this.Sketch;
			target.SuppliedDWGPath = this.SuppliedDWGPath;
            target.ThumbnailView = this.ThumbnailView;
            target.ExtrusionHeight = this.ExtrusionHeight;
            target.ExtrusionUnit = this.ExtrusionUnit;     
        }

        /// <summary>
        /// Determines whether the PublishSettings object is equal to this instance.
        /// </summary>
        /// <param name="target">PublishSettings object to compare.</param>
        /// <returns><c>true</c> if the object is equals to this instance; otherwise <c>false</c>.</returns>
        public bool IsEqualTo(PublishSettings target)
        {
            // Compares with ==, so ExtrusionHeight must match exactly; this throws if target is
            // null.
            if (target.IsPublish2D != this.IsPublish2D)
            {
                return false;
            }
            else if (target.GenerateNWCModel != this.GenerateNWCModel)
            {
                return false;
            }
            else if (target.UsingCreateNWCModelEXE != this.UsingCreateNWCModelEXE)
            {
                return false;
            }
            else if (target.DesignViewRepresentation != this.DesignViewRepresentation)
            {
                return false;
            }
            else if (target.PositionalRepresentation != this.PositionalRepresentation)
            {
                return false;
            }
            else if (target.LevelOfDetailRepresentation != this.LevelOfDetailRepresentation)
            {
                return false;
            }
            else if (target.DrawingViewStyle != this.DrawingViewStyle)
            {
                return false;
            }
            else if (target.Generate2D != this.Generate2D)
            {
                return false;
            }
            else if (target.Sketch != this.Sketch)
            {
                return false;
            }
            else if (target.SuppliedDWGPath != this.SuppliedDWGPath)
            {
                return false;
            }
            else if (target.ThumbnailView != this.ThumbnailView)
            {
                return false;
            }
            else if (target.ExtrusionHeight != this.ExtrusionHeight)
            {
                return false;
            }
            else if (target.ExtrusionUnit != this.ExtrusionUnit)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
