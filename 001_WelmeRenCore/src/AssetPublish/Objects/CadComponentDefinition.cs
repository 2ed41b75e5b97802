using Inventor;

namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// Abstraction for PartComponentDefinition and AssemblyComponentDefinition.
    /// </summary>
    public class CadComponentDefinition
    {
        private PartComponentDefinition m_partDef;
         
        private AssemblyComponentDefinition m_assemDef;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="doc">The CAD document.</param>
        public CadComponentDefinition(Document doc)
        {
            // Only assembly and part documents fill a definition; any other document type leaves
            // both fields null, and every getter below then returns null instead of throwing.
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                // The cast is safe only because DocumentType was checked first; a mismatched type
                // would throw InvalidCastException.
                AssemblyDocument assemDoc = (AssemblyDocument)doc;
                m_assemDef = assemDoc.ComponentDefinition;
            }
            else if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                PartDocument partDoc = (PartDocument)doc;
                m_partDef = partDoc.ComponentDefinition;
            }
        }

        /// <summary>
        /// Gets or sets the PartComponentDefinition.
        /// </summary>
        public PartComponentDefinition PartDefinition
        {
            get
            {
                return m_partDef;
            }

            // The setter does not clear the assembly definition, so both fields can end up set;
            // the getters then prefer the part definition.
            set
            {
                m_partDef = value;
            }
        }

        /// <summary>
        /// Gets or sets the AssemblyComponentDefinition.
        /// </summary>
        public AssemblyComponentDefinition AssemblyDefinition
        {
            get
            {
                return m_assemDef;
            }

            set
            {
                m_assemDef = value;
            }
        }

        /// <summary>
        /// Gets the model parameters of the CAD document.
        /// </summary>
        public Parameters Parameters
        {
            get
            {
                // Part is checked before assembly, so if both definitions are set, the part values
                // win in every getter of this shape.
                if (m_partDef != null)
                    return m_partDef.Parameters;
                else if (m_assemDef != null)
                    return m_assemDef.Parameters;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the work planes of the CAD document.
        /// </summary>
        public WorkPlanes WorkPlanes 
        { 
            get
            {
                if (m_partDef != null)
                    return m_partDef.WorkPlanes;
                else if (m_assemDef != null)
                    return m_assemDef.WorkPlanes;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the work axes of the CAD document.
        /// </summary>
        public WorkAxes WorkAxes
        {
            get
            {
                if (m_partDef != null)
                    return m_partDef.WorkAxes;
                else if (m_assemDef != null)
                    return m_assemDef.WorkAxes;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the work points of the CAD document.
        /// </summary>
        public WorkPoints WorkPoints
        {
            get
            {
                if (m_partDef != null)
                    return m_partDef.WorkPoints;
                else if (m_assemDef != null)
                    return m_assemDef.WorkPoints;
                else
                    return null;               
            }
        }

        /// <summary>
        /// Gets the sketches of the CAD document.
        /// </summary>
        public PlanarSketches Sketches
        {
            get
            {
                if (m_partDef != null)
                    return m_partDef.Sketches;
                else if (m_assemDef != null)
                    return m_assemDef.Sketches;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the iMate definitions of the CAD document.
        /// </summary>
        public iMateDefinitions iMateDefinitions
        {
            get
            {
                if (m_partDef != null)
                    return m_partDef.iMateDefinitions;
                else if (m_assemDef != null)
                    return m_assemDef.iMateDefinitions;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the representation manager of the CAD document.
        /// </summary>
        public RepresentationsManager RepresentationsManager
        {
            get
            {
                if (m_partDef != null)
                    return m_partDef.RepresentationsManager;
                else if (m_assemDef != null)
                    return m_assemDef.RepresentationsManager;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the active design view representation of the CAD document.
        /// </summary>
        public DesignViewRepresentation ActiveDesignViewRepresentation 
        { 
            get
            {
                // Null when neither definition is set, so every representation getter that goes
                // through this property returns null in that case.
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.ActiveDesignViewRepresentation;
            }
        }

        /// <summary>
        /// Gets the active Level Of Detail (LOD) representation of the CAD document.
        /// </summary>
        public LevelOfDetailRepresentation ActiveLevelOfDetailRepresentation
        {
            get
            {
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.ActiveLevelOfDetailRepresentation;
            }
        }

        /// <summary>
        /// Gets the active positional representation of the CAD document.
        /// </summary>
        public PositionalRepresentation ActivePositionalRepresentation
        {
            get
            {
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.ActivePositionalRepresentation;
            }
        }

        /// <summary>
        /// Gets the design view representation collection of the CAD document.
        /// </summary>
        public DesignViewRepresentations DesignViewRepresentations
        {
            get
            {
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.DesignViewRepresentations;
            }
        }

        /// <summary>
        /// Gets the Level Of Detail (LOD) representation collection of the CAD document.
        /// </summary>
        public LevelOfDetailRepresentations LevelOfDetailRepresentations
        {
            get
            {
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.LevelOfDetailRepresentations;
            }
        }

        /// <summary>
        /// Gets the positional representation collection of the CAD document.
        /// </summary>
        public PositionalRepresentations PositionalRepresentations
        {
            get
            {
                if (this.RepresentationsManager == null)
                    return null;
                else
                    return this.RepresentationsManager.PositionalRepresentations;
            }
        }
    }
}
