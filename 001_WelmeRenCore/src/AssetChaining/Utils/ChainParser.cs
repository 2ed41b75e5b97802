using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using WelmeRen.Core.Settings;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining.Utils
{
    /// <summary>
    /// Utility class that resolves chain segments using a <see cref="ChainRouteDescriptor"/>, a style,
    /// and a polyline representing the desired route. 
    /// </summary>
    public sealed class ChainParser
    {
        #region Fields

        /// <summary>
        /// Turn segments prepared during pre-processing, keyed by the polyline segment index whose
        /// end corner they replace. The table is rebuilt on every resolve, so a parser can be
        /// reused for several chains.
        /// </summary>
        private Dictionary<int, TurnSegment> m_turnSegments;
        /// <summary>
        /// Vector3D.AngleBetween returns degrees, so angles are multiplied by this ratio to get
        /// radians. Quaternion takes degrees, so it is divided back out there.
        /// </summary>
        private const double DegreeToRadiansRatio = Math.PI / 180;

        #endregion

        #region Properties

        /// <summary>
        /// Describes the route that's being constructed.
        /// </summary>
        public ChainRouteDescriptor ChainRouteDescriptor { get; set; }

        /// <summary>
        /// <see cref="Style"/> object consisting of the desired chain segments. This style represents a family in storage.
        /// </summary>
        public ChainingStyle ChainingStyle { get; set; }

        /// <summary>
        /// The default straight segment to be used when generating a new chain.
        /// </summary>
        private StraightSegment StraightSegmentTemplate => ChainingStyle.StraightSegmentTemplate;

        /// <summary>
        /// Retrieves the turn segment template with the specified style and rotation direction. 
        /// This method retrieves a standard template segment if one exists, otherwise, it will 
        /// return a modifiable template.
        /// </summary>
        /// <typeparam name="TTurnSegment">The type of turn segment template to retrieve.</typeparam>
        /// <param name="isClockwise">A value indicating whether the segment turns clockwise or counter-clockwise.</param>
        private TTurnSegment GetTurnSegmentTemplate<TTurnSegment>(bool isClockwise) where TTurnSegment : TurnSegment
        {
            // Returns the first template whose direction matches or is Neutral. A Neutral template
            // listed before a directional one therefore wins. When nothing matches, the result is
            // null, and the callers read Family or Variant from it without a null check.
            TTurnSegment[] segments = ChainingStyle.GetTurnSegmentTemplate<TTurnSegment>();
            if (segments.Any())
            {
                foreach (TTurnSegment segment in segments)
                {
                    TurnSegmentRotationDirection direction = segment.RotationDirection;
                    TurnSegmentRotationDirection desiredDirection =
                        isClockwise ? TurnSegmentRotationDirection.Clockwise : TurnSegmentRotationDirection.Anticlockwise;
                    if (direction == desiredDirection || direction == TurnSegmentRotationDirection.Any)
                    {
                        return segment;
                    }
                }
            }
            // default(TTurnSegment) is null here because TTurnSegment is constrained to a class
            // type.
            return default(TTurnSegment);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves the chain segments in the asset chain, using the selected style, route descriptor, and 
        /// their associated families.  After resolving the chain segments, the all the segments in the chain 
        /// will be resolved (i.e. every segment in the chain will be placed).
        /// This method requires all families referenced in the style to exist in storage. 
        /// </summary>
        /// <exception cref="InvalidOperationException">Chaining Style or Chain Route Descriptor is not set.</exception>
        public void ResolveAssetChain(AssetChainPolyline assetChain)
        {
            if (ChainingStyle == null)
            {
                throw new InvalidOperationException(nameof(ChainingStyle));
            }
            if (ChainRouteDescriptor == null)
            {
                throw new InvalidOperationException(nameof(ChainRouteDescriptor));
            }

            // The style receives the route descriptor before any template is read, so templates
            // resolved below see the current route.
            ChainingStyle.ChainRoute = ChainRouteDescriptor;

            // Pre-processing can merge and remove polyline segments and shorten straight lines at
            // corners. The segment count must be read after this call, not before.
            PreProcessRoute(assetChain);

            int polylineCount = assetChain.LineSegmentCount;
            for (int i = 0; i < polylineCount; i++)
            {
                // The index is passed by ref, but no shown path inside the call changes it.
                ProcessSegment(assetChain, ref i);
            }

            // This runs only after every segment is emitted, because it merges neighbours across
            // the whole ChainSegments list, including the wrap from the last to the first in a
            // closed chain.
            ElimiateUnnecessaryCustomSegments(assetChain);
        }

        /// <summary>
        /// The following method will convert the radius parameter in the polyline to the selected radius of the style.
        /// It will then combine the straight line segments, so the parser will have fewer segments to process.
        /// </summary>
        private void PreProcessRoute(AssetChainPolyline assetChain)
        {
            // Keys in this table are indices after merging, so it must be filled only after
            // MergeStraightSegments has run.
            m_turnSegments = new Dictionary<int, TurnSegment>();

            // Merge all successive straight line segments and update the polyline
            MergeStraightSegments(assetChain);

            // If straight turn is used then always zero the radius.
            // The reason for this is if the user places a single line and change the radius, that would
            // affect the line segment length calculation.
            bool isStraightTurn = ChainingStyle.UseStraightTurn;
            // The count is re-read on every pass, but this loop never removes segments, so it
            // stays fixed here.
            for (int i = 0; i < assetChain.LineSegmentCount; ++i)
            {
                AssetChainPolylineSegment assetChainSegment = assetChain.GetLineSegment(i);
                if (isStraightTurn)
                {
                    // Angle is cleared together with Radius, so later code never sees an arc angle
                    // on a segment with no radius.
                    if (assetChainSegment.Radius != 0)
                    {
                        assetChainSegment.Radius = 0;
                        assetChainSegment.Angle = 0;
                    }
                }
                else
                {
                    // Piping styles require special handling. Any corners of the UCS define a polyline. If 
                    // a straight pipe is used, every corner will then intersect with its joint, so the 
                    // chain is constructed incorrectly. To fix this, create arc type turns at corners where
                    // there are single straight lines.
                    if (assetChainSegment.IsStraightLine && 
                        i != assetChain.LineSegmentCount - 1) // if its not the last segment
                    {
                        // The arc turn shortens this line's end and the next line's start in
                        // place. The straight pass later uses those trimmed endpoints as its
                        // lengths.
                        AssetChainPolylineSegment nextSegment = assetChain.GetLineSegment(i + 1); // get the following segment
                        if (nextSegment.IsStraightLine)
                        {
                            // Returns null for collinear lines, so no turn is recorded and the
                            // straight pass emits nothing at that corner.
                            TurnSegment closedTurn = GetArcTurnSegmentForCorner(assetChainSegment, nextSegment);
                            // The created arc turn will replace the polyline. Therefore the number of polyline 
                            // segments will be the same, but there will be a turn segment at that position.
                            if(closedTurn != null)
                                m_turnSegments.Add(i, closedTurn);
                        }
                    }
                }
            }

            // If the asset chain is continuous, then we need to calculate the joint between the last and the first segment.
            if (assetChain.Closed)
            {
                // This runs after the corner loop, so the closing turn trims the last line's end
                // and the first line's start after their other ends were trimmed.
                CloseArcTurnAssetChain(assetChain);
            }
        }

        /// <summary>
        /// Merges all the consecutive collinear straight line segments and makes it a single straight line.
        /// Example: (SLine)(SLine)(Curve)(SLine)(SLine) 
        /// will be: (SLine)(Curve)(SLine)
        /// </summary>
        /// <param name="assetChain">The polyline which needs to be changed.</param>
        private void MergeStraightSegments(AssetChainPolyline assetChain)
        {
            // Merging shrinks the count, and the bound is re-read on each pass. The inner loop
            // keeps eating segments that follow i until a non-straight one or a change of
            // direction appears. Example: three straight lines along +X, of lengths 2, 3 and 5,
            // become one line of length 10.
            for (int i = 0; i < assetChain.LineSegmentCount - 1; i++)
            {
                AssetChainPolylineSegment assetChainSegment = assetChain.GetLineSegment(i);
                if (assetChainSegment.IsStraightLine)
                {
                    int index = i + 1;
                    while (index < assetChain.LineSegmentCount) // inner loop
                    {
                        AssetChainPolylineSegment nextAssetChainSegment = assetChain.GetLineSegment(index);
                        // AngleBetween is 0 only for the same direction. A segment that doubles
                        // back has an angle of 180, so it is not merged.
                        if (!nextAssetChainSegment.IsStraightLine
                            || !Vector3D.AngleBetween(assetChainSegment.Direction, nextAssetChainSegment.Direction).
                                    EqualsWithTolerance(0))
                        {
                            break;
                        }
                        // Extending the end point lengthens the kept segment. Direction is
                        // expected to follow from its endpoints, which makes a merged line report
                        // the combined length.
                        assetChainSegment.EndPoint = nextAssetChainSegment.EndPoint;
                        assetChain.RemoveLineSegment(index);
                    }
                }
            }

            // Continuous chain, Last inner line should be merged with the start point of our polyline
            if (assetChain.Closed)
            {
                AssetChainPolylineSegment firstLine = assetChain.GetLineSegment(0);
                AssetChainPolylineSegment lastLine = assetChain.GetLineSegment(assetChain.LineSegmentCount - 1);
                // In a closed route, when the last line runs on in the first line's direction, the
                // two are one straight run across the seam. The first line takes over the last
                // line's start, so index 0 stays the first straight.
                if (Vector3D.AngleBetween(firstLine.Direction, lastLine.Direction).EqualsWithTolerance(0))
                {
                    firstLine.StartPoint = lastLine.StartPoint;
                    assetChain.RemoveLineSegment(assetChain.LineSegmentCount - 1);
                }
            }
        }

        /// <summary>
        /// The following method will call another method to create a turning segment at the point
        /// where the first and the last segment of the polyline is located and names it the closing
        /// segment of the entire asset chain.
        /// </summary>
        private void CloseArcTurnAssetChain(AssetChainPolyline assetChain)
        {
            // Closed straight-turn styles are handled later, in CloseStraightTurnAssetChain,
            // during the straight pass.
            if (!ChainingStyle.UseStraightTurn)
            {
                AssetChainPolylineSegment firstLine = assetChain.GetLineSegment(0);
                AssetChainPolylineSegment lastLine = assetChain.GetLineSegment(assetChain.LineSegmentCount - 1);
                // Keyed under the last index, so the last straight segment emits this turn after
                // itself, as the final chain segment.
                if (lastLine.IsStraightLine && firstLine.IsStraightLine)
                {
                    TurnSegment closedTurn = GetArcTurnSegmentForCorner(lastLine, firstLine);
                    if (closedTurn != null)
                        m_turnSegments.Add(assetChain.LineSegmentCount - 1, closedTurn);
                }
            }
        }

        #region Process Individual Segments

        /// <summary>
        /// Processes a segment in the asset chain. It will resolve the type of segment (arc or straight) and call 
        /// the appropriate sub-routine to resolve it.
        /// </summary>
        /// <param name="assetChain">Asset Chain.</param>
        /// <param name="segmentIndex">Segment index in the chain.</param>
        private void ProcessSegment(AssetChainPolyline assetChain, ref int segmentIndex)
        {
            // Turns never get their own polyline index. A straight line emits the turn at its end
            // corner, and an arc segment emits its own arc turn.
            AssetChainPolylineSegment assetChainSegment = assetChain.GetLineSegment(segmentIndex);
            if (assetChainSegment.IsStraightLine)
            {
                ProcessStraightSegment(assetChain, assetChainSegment, segmentIndex);
            }
            else
            {
                ProcessArcSegment(assetChain, assetChainSegment);
            }
        }

        /// <summary>
        /// Resolves the given straight line segment, and adds it to the chain.
        /// If straight turn is desired, then a straight turn is added to the project if the next segment
        /// is a straight line.
        /// If straight turn is not desired but the corner is single line, then the arc turn prepared for
        /// that corner is added.
        /// </summary>
        private void ProcessStraightSegment(AssetChainPolyline assetChain, AssetChainPolylineSegment assetChainSegment, int segmentIndex)
        {
            // Copies of the trimmed endpoints. They are moved by the deductions below without
            // changing the polyline.
            var segmentStartPoint = assetChainSegment.StartPoint;
            var segmentEndPoint = assetChainSegment.EndPoint;
            var isFirstSegment = segmentIndex == 0;
            var isLastSegment = segmentIndex == assetChain.LineSegmentCount - 1;

            // Root straight segment
            var segment = new StraightSegment(StraightSegmentTemplate);
            assetChain.ChainSegments.Add(segment);
            // This is the index of this straight in ChainSegments, not in the polyline. The
            // splitter later replaces the entry at this index, and closing a chain may lower it by
            // one.
            var segmentIndex2 = assetChain.ChainSegments.Count - 1;

            // This is the full run length before deductions. It assumes Direction spans from start
            // to end.
            segment.Length = assetChainSegment.Direction.Length;

            double firstSideStraightTurnDeduction = 0;
            double lastSideStraightTurnDeduction = 0;

            // We set both turns as null since at the end we can redistribute length if necessary between consecutive straight segments
            TurnSegment previewTurnSegment = null;
            TurnSegment nextTurnSegment = null;

            // Take the turn placed before this segment and its length deduction
            if (!isFirstSegment)
            {
                // This assumes the chain segment just before this straight is a turn. It holds
                // only when the previous polyline segment emitted a turn; a preceding straight
                // without one makes this cast throw.
                previewTurnSegment = (TurnSegment)assetChain.ChainSegments[assetChain.ChainSegments.Count - 2];
                firstSideStraightTurnDeduction = previewTurnSegment.EndSideLengthDeduction;
            }

            // Add an arc turn/straight turn/closing segment between the consecutive straight segments, based on the chaining style
            if (isLastSegment)  // stop if it's the end of chain
            {
                if (assetChain.Closed)  // If continuous, make the closing turn in the last segment
                {
                    if (ChainingStyle.UseStraightTurn)
                    {
                        // Closing a chain may remove ChainSegments[0], which is why the index is
                        // passed by ref and kept in step.
                        bool hasShortenedSegment = CloseStraightTurnAssetChain(assetChain, assetChainSegment, ref segmentIndex2, out nextTurnSegment);
                        if (hasShortenedSegment)
                        {
                            // Add a straight turn
                            lastSideStraightTurnDeduction = nextTurnSegment.StartSideLengthDeduction;
                        }
                    }
                    else if ((m_turnSegments?.ContainsKey(segmentIndex)).GetValueOrDefault())
                    {
                        assetChain.ChainSegments.Add(m_turnSegments[segmentIndex]);
                        // For the straight turn segment, length calc will be done outside after the all the straight is inserted
                    }
                }
            }
            else
            {
                AssetChainPolylineSegment nextAssetChainSegment = assetChain.GetLineSegment(segmentIndex + 1);
                if (nextAssetChainSegment.IsStraightLine)
                {
                    if (ChainingStyle.UseStraightTurn)
                    {
                        // The width comes from the newly created straight, so the mitre matches
                        // the run it joins.
                        StraightTurnSegment straightTurn = GetStraightTurnSegmentForCorner(assetChainSegment,
                            nextAssetChainSegment, segment.Width);
                        assetChain.ChainSegments.Add(straightTurn);
                        nextTurnSegment = straightTurn;
                        // The turn's start-side deduction shortens the end of this straight, so
                        // the two meet where the mitre begins.
                        lastSideStraightTurnDeduction = nextTurnSegment.StartSideLengthDeduction;
                    }
                    else if ((m_turnSegments?.ContainsKey(segmentIndex)).GetValueOrDefault())
                    {
                        assetChain.ChainSegments.Add(m_turnSegments[segmentIndex]);
                        // For the straight turn segment, length calc will be done outside after the all the straight is inserted
                    }
                }
            }

            // Set start point tangent
            Vector3D tangent = segmentStartPoint - segmentEndPoint;
            // The start connector points back along the run, from end to start. The end connector
            // points forward. Connectors face outward from the part.
            tangent.Normalize();
            segment.StartConnectorDirection = tangent;

            // Set end point tangent
            segment.EndConnectorDirection = -tangent;

            // Apply deduction of straight turn length from this/our straight segment to the process of calculating
            // If straight turn length is more than the length of the current straight segment then distribute the
            // length between 2 straight turn
            if (segment.Length - (firstSideStraightTurnDeduction + lastSideStraightTurnDeduction) <= 0)
            {
                // If there is a straight turn to the left then set its length to minimum
                if (previewTurnSegment is StraightTurnSegment)
                {
                    // When the deductions at both ends use up the whole run, each adjacent
                    // straight turn drops to its minimum leg. Example: a run of length 1 with
                    // deductions of 0.6 and 0.6 gives -0.2, so both legs shrink to their minimums.
                    // The turn is then flagged non-standard because it no longer matches its
                    // catalogue size.
                    firstSideStraightTurnDeduction = ((StraightTurnSegment)previewTurnSegment).Length2Parameter.InternalMinValue;
                    ((StraightTurnSegment)previewTurnSegment).Length2 = ((StraightTurnSegment)previewTurnSegment).Length2Parameter.InternalMinValue;
                    ((StraightTurnSegment)previewTurnSegment).IsStandard = false;
                }
                // If there is a straight turn to the right then set its length to minimum
                if (nextTurnSegment is StraightTurnSegment)
                {
                    lastSideStraightTurnDeduction = ((StraightTurnSegment)nextTurnSegment).Length1Parameter.InternalMinValue;
                    ((StraightTurnSegment)nextTurnSegment).Length1 = ((StraightTurnSegment)nextTurnSegment).Length1Parameter.InternalMinValue;
                    ((StraightTurnSegment)nextTurnSegment).IsStandard = false;
                }
            }

            // Update points based on deduction and plus set the new length of the straight segment after deduction
            MovePointByLengthDeduction(ref segmentStartPoint, ref segmentEndPoint, firstSideStraightTurnDeduction, lastSideStraightTurnDeduction);
            // The result can still be zero or negative when the minimum legs exceed the run. The
            // splitter then leaves the segment whole.
            segment.Length -= (firstSideStraightTurnDeduction + lastSideStraightTurnDeduction);

            // Update connector locations
            segment.StartConnectorLocation = segmentStartPoint;
            segment.EndConnectorLocation = segmentEndPoint;

            // Update strait turn previous and next connection locations
            if (previewTurnSegment != null)
            {
                // The turns are re-anchored to the trimmed endpoints, so every joint shares one
                // location. Directions are flipped so that facing connectors oppose each other.
                previewTurnSegment.EndConnectorLocation = segmentStartPoint;
                previewTurnSegment.EndConnectorDirection = -segment.StartConnectorDirection;
            }
            if (nextTurnSegment != null)
            {
                nextTurnSegment.StartConnectorLocation = segmentEndPoint;
                nextTurnSegment.StartConnectorDirection = -segment.EndConnectorDirection;
            }

            // This must come last, because the splitter copies this segment's final connectors
            // into the pieces it creates.
            SeparateStraightSegments(assetChain, segment, segmentIndex2);
        }

        /// <summary>
        /// An arc polyline segment becomes a single arc turn between its endpoints. The tangents
        /// are the chord rotated by half the sweep angle about Z.
        /// </summary>
        private void ProcessArcSegment(AssetChainPolyline assetChain, AssetChainPolylineSegment lineSegment)
        {
            Point3D startPoint = lineSegment.StartPoint;
            Point3D endPoint = lineSegment.EndPoint;
            // A negative Angle selects the clockwise template.
            ArcTurnSegment arcTurn = GetArcSegment(lineSegment);
            arcTurn.StartConnectorLocation = startPoint;
            arcTurn.EndConnectorLocation = endPoint;

            // Rotate the start vector
            double angle = -lineSegment.Angle / 2;  // Angle is in radians
            Matrix3D matrix = Matrix3D.Identity;
            // The angle is converted from radians to degrees because the WPF Quaternion
            // constructor takes degrees.
            var quaternion = new Quaternion(new Vector3D(0, 0, 1), angle / DegreeToRadiansRatio);
            matrix.Rotate(quaternion);
            // The reversed chord is rotated by minus half the angle, which gives the outward
            // tangent at the start. Example: a 90 degree arc rotates the chord by 45 degrees.
            Vector3D tangent = matrix.Transform(startPoint - endPoint); // reversed tangent because it is start point
            tangent.Normalize();
            arcTurn.StartConnectorDirection = tangent;

            // Rotate the end vector
            angle = lineSegment.Angle / 2; // Angle is in radians
            quaternion = new Quaternion(new Vector3D(0, 0, 1), angle / DegreeToRadiansRatio);
            matrix = Matrix3D.Identity;
            matrix.Rotate(quaternion);
            tangent = matrix.Transform(endPoint - startPoint);
            tangent.Normalize();
            arcTurn.EndConnectorDirection = tangent;

            // Add the arc turn to the chain
            assetChain.ChainSegments.Add(arcTurn);
        }

        #endregion

        #region Turn Generation

        /// <summary>
        /// Creates the arc turn used at the corner between the provided line segments and shortens the lines by the turn.
        /// </summary>
        /// <param name="lineSegment">The first straight line.</param>
        /// <param name="nextLineSegment">The second straight line.</param>
        /// <returns>The arc turn for the corner, or null if the lines are collinear.</returns>
        private ArcTurnSegment GetArcTurnSegmentForCorner(AssetChainPolylineSegment lineSegment, AssetChainPolylineSegment nextLineSegment)
        {
            // EndPoint is read before it is trimmed below, so this is the original corner point.
            Point3D connectionPoint = lineSegment.EndPoint;
            Vector3D tangent1 = lineSegment.Direction;
            Vector3D tangent2 = nextLineSegment.Direction;
            // Matrix3D class works with radians
            double angleRad = Vector3D.AngleBetween(tangent1, tangent2) * DegreeToRadiansRatio;
            if (Vector3D.AngleBetween(tangent1, tangent2).EqualsWithTolerance(0))
            {
                return null;
            }

            // The turn direction is found from the sign of the Z axis. Exact equality with +Z
            // means a counterclockwise turn, and anything else counts as clockwise.
            Vector3D axis = Vector3D.CrossProduct(tangent1, tangent2);
            axis.Normalize();
            bool clockwise = !axis.Equals(new Vector3D(0, 0, 1));

            // Copy the default arc turn family
            ArcTurnSegment turn = GetTurnSegmentTemplate<ArcTurnSegment>(clockwise);

            // The root straight segment
            StraightSegment straightSegment = StraightSegmentTemplate;
            // get arc turn family definition from storage
            WelmeRen.Core.AssetService.Objects.Family family = turn.Family;

            // Lookup order: the template's own variant, then each family variant, then the base
            // family. Each match needs the same angle, width and height. Radius is not compared
            // here.
            ArcTurnSegment standardTurn = null;
            bool hasFound = false;

            // Search if the angle in style variant matches the turn radians
            if (turn.Variant != null)
            {
                // Every candidate is a clone, so the shared template is never mutated.
                standardTurn = ConstructArcTurnSegment(turn);
                standardTurn.IsStandard = true;
                standardTurn.Variant = turn.Variant;
                if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(angleRad)) &&
                    standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                    standardTurn.Height.EqualsWithTolerance(straightSegment.Height)
                    )
                {
                    hasFound = true;
                }
            }

            if (!hasFound && family != null)
            {
                // Browse the variant of the turn family definition
                foreach (WelmeRen.Core.AssetService.Objects.Variant v in family.Variants)
                {
                    standardTurn = ConstructArcTurnSegment(turn);
                    standardTurn.IsStandard = true;
                    standardTurn.Variant = v;
                    if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(angleRad)) &&
                        standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                        standardTurn.Height.EqualsWithTolerance(straightSegment.Height))
                    {
                        hasFound = true;
                        break;
                    }
                }
            }

            // Switch to the base variant of the turn family definition
            if (!hasFound)
            {
                standardTurn = ConstructArcTurnSegment(turn);
                standardTurn.IsStandard = true;
                standardTurn.Variant = null;
                // If this variant meet the requirements then spot on else we need to create the family create based on the below code.
                if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(angleRad)) &&
                    standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                    standardTurn.Height.EqualsWithTolerance(straightSegment.Height))
                {
                    hasFound = true;
                }
            }

            // Create a turn that fits the straight segment
            if (!hasFound)
            {
                // Without a catalogue match, the last clone is resized into a custom turn and
                // keeps the template's radius.
                standardTurn.IsStandard = false;
                standardTurn.Variant = null;
                standardTurn.Angle = Math.Abs(angleRad);
                standardTurn.Height = straightSegment.Height;
                standardTurn.Width = straightSegment.Width;
                hasFound = true;
            }

            // Calculate the end and start point of the strait segment
            // a.k.a. shortens the straight segments by the turn's radius
            // offset = radius * tan(theta/2), theta being the deflection angle
            double offset = standardTurn.Radius * Math.Tan(Math.Abs(angleRad) / 2);
            tangent1.Normalize();
            Vector3D delta = tangent1 * -offset;
            Point3D endPoint = connectionPoint + delta; // Actual connection point for the straight segment
            tangent2.Normalize();
            delta = tangent2 * offset;
            Point3D startPoint = connectionPoint + delta; // Actual connection point for the next straight segment

            // This mutates both polyline segments. Later length calculations depend on these
            // trimmed points.
            lineSegment.EndPoint = endPoint;
            nextLineSegment.StartPoint = startPoint;

            standardTurn.StartConnectorLocation = endPoint;
            standardTurn.EndConnectorLocation = startPoint;

            // Both connectors face outward. The start connector points back along the incoming
            // line.
            standardTurn.StartConnectorDirection = -tangent1;
            standardTurn.EndConnectorDirection = tangent2;

            // Return the modified turn
            return standardTurn;
        }

        private ArcTurnSegment ConstructArcTurnSegment(ArcTurnSegment templateArcTurn)
        {
            return (ArcTurnSegment)templateArcTurn.Clone();
        }

        private ArcTurnSegment GetArcSegment(AssetChainPolylineSegment lineSegment)
        {
            // Copy the default arc turn family
            ArcTurnSegment turn = GetTurnSegmentTemplate<ArcTurnSegment>(lineSegment.Angle < 0);

            // The root straight segment
            StraightSegment straightSegment = StraightSegmentTemplate;
            // get arc turn family definition from storage
            WelmeRen.Core.AssetService.Objects.Family family = turn.Family;

            ArcTurnSegment standardTurn = null;
            bool hasFound = false;

            // Search if the angle in style variant matches the turn radians
            if (turn.Variant != null)
            {
                standardTurn = ConstructArcTurnSegment(turn);
                standardTurn.IsStandard = true;
                standardTurn.Variant = turn.Variant;
                // Unlike at corners, every check here also requires the drawn radius to match.
                if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(lineSegment.Angle)) &&
                    standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                    standardTurn.Height.EqualsWithTolerance(straightSegment.Height) &&
                    standardTurn.Radius.EqualsWithTolerance(lineSegment.Radius)
                    )
                {
                    hasFound = true;
                }
            }

            if (!hasFound && family != null)
            {
                // Browse the variant of the turn family definition
                foreach (WelmeRen.Core.AssetService.Objects.Variant v in family.Variants)
                {
                    standardTurn = ConstructArcTurnSegment(turn);
                    standardTurn.IsStandard = true;
                    standardTurn.Variant = v;
                    if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(lineSegment.Angle)) &&
                        standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                        standardTurn.Height.EqualsWithTolerance(straightSegment.Height) &&
                        standardTurn.Radius.EqualsWithTolerance(lineSegment.Radius)
                        )
                    {
                        hasFound = true;
                        break;
                    }
                }
            }

            // Switch to the base variant of the turn family definition
            if (!hasFound)
            {
                standardTurn = ConstructArcTurnSegment(turn);
                standardTurn.IsStandard = true;
                standardTurn.Variant = null;
                // If this variant meet the requirements then spot on else we need to create the family create based on the below code.
                if (standardTurn.Angle.EqualsWithTolerance(Math.Abs(lineSegment.Angle)) &&
                    standardTurn.Width.EqualsWithTolerance(straightSegment.Width) &&
                    standardTurn.Height.EqualsWithTolerance(straightSegment.Height) &&
                    standardTurn.Radius.EqualsWithTolerance(lineSegment.Radius)
                    )
                {
                    hasFound = true;
                }
            }

            // Create a turn that fits the straight segment
            if (!hasFound)
            {
                standardTurn.IsStandard = false;
                standardTurn.Variant = null;
                standardTurn.Angle = Math.Abs(lineSegment.Angle);
                standardTurn.Height = straightSegment.Height;
                standardTurn.Width = straightSegment.Width;
                // A custom arc takes the drawn radius, not the template's.
                standardTurn.Radius = lineSegment.Radius;
                hasFound = true;
            }

            // Return the modified turn
            return standardTurn;
        }

        #endregion

        #region Straight Turn Generation

        private StraightTurnSegment GetStraightTurnSegmentForCorner(AssetChainPolylineSegment line1, AssetChainPolylineSegment line2, double width)
        {
            Vector3D tangent1 = line1.Direction;
            Vector3D tangent2 = line2.Direction;
            // Matrix3D class works with radians
            double angleRad = Vector3D.AngleBetween(tangent1, tangent2) * DegreeToRadiansRatio;
            Vector3D axis = Vector3D.CrossProduct(tangent1, tangent2);
            axis.Normalize();
            bool clockwise = !axis.Equals(new Vector3D(0, 0, 1));

            // Copy the default straight turn family
            StraightTurnSegment turn = new StraightTurnSegment(GetTurnSegmentTemplate<StraightTurnSegment>(clockwise));

            // Check if the straight turn family match the desired angle and width
            if (turn.Angle.EqualsWithTolerance(Math.Abs(angleRad)) &&
                turn.Width.EqualsWithTolerance(width))
            {
                turn.IsStandard = true;
            }
            else
            {
                // Create a turn that fits the straight segment
                turn.IsStandard = false;
                turn.Width = width;
                turn.Angle = Math.Abs(angleRad);
            }
            return turn;
        }

        /// <summary>
        /// Adds the closing mitre between the last and the first straight, and trims the first
        /// straight's start by the mitre's end-side deduction. The method returns false when
        /// nothing was added. The first chain segment is assumed to be a straight.
        /// </summary>
        private bool CloseStraightTurnAssetChain(AssetChainPolyline assetChain, AssetChainPolylineSegment lastSegment, ref int straightSegmentIndex, out TurnSegment nextTurnSegment)
        {
            nextTurnSegment = null;
            // If continuous chain is disable
            if (!assetChain.Closed || !ChainingStyle.UseStraightTurn)
            {
                return false;
            }

            // First segment
            AssetChainPolylineSegment firstLine = assetChain.GetLineSegment(0);
            Point3D firstLineStart = firstLine.StartPoint;
            Point3D firstLineEnd = firstLine.EndPoint;

            // No closing turn is needed if the last and the first lines are collinear
            if ((Vector3D.AngleBetween(lastSegment.Direction, firstLine.Direction) * DegreeToRadiansRatio).EqualsWithTolerance(0))
            {
                return false;
            }

            // The cast yields null when the first chain segment is an arc. The width read on the
            // next line then fails.
            StraightSegment firstStraightSegment = assetChain.ChainSegments[0] as StraightSegment;
            StraightTurnSegment straightTurnSegment =
                GetStraightTurnSegmentForCorner(lastSegment, firstLine, firstStraightSegment.Width);
            // Only if the deduction is smaller
            if (firstStraightSegment.Length > straightTurnSegment.EndSideLengthDeduction)
            {
                assetChain.ChainSegments.Add(straightTurnSegment);
                nextTurnSegment = straightTurnSegment;
                MovePointByLengthDeduction(ref firstLineStart, ref firstLineEnd, nextTurnSegment.EndSideLengthDeduction, 0);

                firstStraightSegment.Length -= nextTurnSegment.EndSideLengthDeduction;

                firstStraightSegment.StartConnectorLocation = firstLineStart;

                double minSegmentLength = StraightSegmentTemplate.LengthParameter.InternalMinValue;
                // After a split, index 1 is the next piece of the first run. If the first piece
                // fell below the minimum length, it is folded into that piece.
                StraightSegment secondSegment = assetChain.ChainSegments[1] as StraightSegment; // 1 because we inserted the first and last turn already
                if (firstStraightSegment.Length < minSegmentLength && secondSegment != null)
                {
                    secondSegment.Length += firstStraightSegment.Length;
                    secondSegment.StartConnectorLocation = firstStraightSegment.StartConnectorLocation;
                    secondSegment.StartConnectorDirection = firstStraightSegment.StartConnectorDirection;
                    assetChain.ChainSegments.RemoveAt(0);
                    secondSegment.IsStandard = false;
                    firstStraightSegment = secondSegment;
                    // Removing index 0 shifts every later entry down by one, including the current
                    // last straight.
                    --straightSegmentIndex;    // we removed the first root segment   
                }

                nextTurnSegment.EndConnectorLocation = firstStraightSegment.StartConnectorLocation;
                nextTurnSegment.EndConnectorDirection = -firstStraightSegment.StartConnectorDirection;

                return true;
            }

            // The first straight segment is too short for the turn's deduction
            return false;
        }

        /// <summary>
        /// Moves the start forward and the end backward along the segment. A zero deduction leaves
        /// that end untouched. Endpoints that coincide give a NaN direction after Normalize.
        /// </summary>
        private void MovePointByLengthDeduction(ref Point3D startPoint, ref Point3D endPoint, double startSideDeduction, double endSideDeduction)
        {
            var length = endPoint - startPoint;
            length.Normalize();

            if (startSideDeduction != 0)
            {
                var delta = length * startSideDeduction;
                startPoint = startPoint + delta;
            }
            if (endSideDeduction != 0)
            {
                var delta = -length * endSideDeduction;
                endPoint = endPoint + delta;
            }
        }

        #endregion

        /// <summary>
        /// Replaces one straight with full-length standard pieces plus one custom piece for the
        /// remainder. Runs no longer than template length plus minimum length stay as one piece.
        /// </summary>
        private void SeparateStraightSegments(AssetChainPolyline assetChain, StraightSegment straightSegment, int segmentIndex)
        {
            double totalSegmentLenght = straightSegment.Length;
            double templateSegmentLength = StraightSegmentTemplate.Length;
            double minimumSegmentLength = StraightSegmentTemplate.LengthParameter.InternalMinValue;

            if (totalSegmentLenght > templateSegmentLength + minimumSegmentLength)
            {
                // Example: a total of 25 with a template of 10 gives 2 pieces and a remainder of
                // 5.
                int straightSegmentsCount = (int)Math.Floor(totalSegmentLenght / templateSegmentLength);
                double remainder = totalSegmentLenght - (straightSegmentsCount * templateSegmentLength);

                // A remainder below the minimum length takes one full piece back. Example: a total
                // of 21 with a template of 10 and a minimum of 2 gives 1 piece and a remainder of
                // 11.
                if (remainder < minimumSegmentLength && straightSegmentsCount > 1 && !remainder.EqualsWithTolerance(0))
                {
                    straightSegmentsCount--;
                    remainder += templateSegmentLength;
                }

                Point3D currentSegmentStart = straightSegment.StartConnectorLocation;
                Point3D pointEnd = straightSegment.EndConnectorLocation;

                // We remove the current straight segment because we will replace with multiple straight segments
                assetChain.ChainSegments.RemoveAt(segmentIndex);

                // Each piece is laid along the original direction. The final piece ends exactly at
                // pointEnd only when the remainder is zero.
                while (straightSegmentsCount-- > 0)
                {
                    StraightSegment splitStraightSegment = new StraightSegment(StraightSegmentTemplate);
                    splitStraightSegment.IsStandard = true;
                    // Start
                    splitStraightSegment.StartConnectorLocation = currentSegmentStart;
                    splitStraightSegment.StartConnectorDirection = straightSegment.StartConnectorDirection;
                    // End - Length minus deduction of the turn for each end side, skip first and last (every other else side has previously updated distribution of length & direction)
                    var delta = pointEnd - currentSegmentStart;
                    delta.Normalize();
                    delta *= splitStraightSegment.Length;
                    var temporaryEndPoint = currentSegmentStart + delta;
                    splitStraightSegment.EndConnectorLocation = temporaryEndPoint;
                    splitStraightSegment.EndConnectorDirection = straightSegment.EndConnectorDirection;

                    // Start for next which is the same end as previous
                    currentSegmentStart = temporaryEndPoint;

                    // insert the segment back in the list
                    assetChain.ChainSegments.Insert(segmentIndex++, splitStraightSegment);
                }

                // Remainder should not be distributed ideally if we have already to small segments.
                if (!remainder.EqualsWithTolerance(0))
                {
                    // Make an extra semgent because of remainder length after deduction
                    StraightSegment straightSegmentWithReminder = new StraightSegment(StraightSegmentTemplate);
                    straightSegmentWithReminder.IsStandard = false; // Explicitly mark this as non standard
                    straightSegmentWithReminder.Length = remainder;
                    straightSegmentWithReminder.StartConnectorLocation = currentSegmentStart;
                    straightSegmentWithReminder.StartConnectorDirection = straightSegment.StartConnectorDirection;
                    straightSegmentWithReminder.EndConnectorLocation = pointEnd;
                    straightSegmentWithReminder.EndConnectorDirection = straightSegment.EndConnectorDirection;

                    assetChain.ChainSegments.Insert(segmentIndex++, straightSegmentWithReminder);
                }
            }
        }

        /// <summary>
        /// Only for straight-turn styles. A mitre is merged with neighbouring straights so that
        /// fewer pieces are placed. A standard mitre absorbs both neighbours only when neither is
        /// standard. A custom mitre absorbs only custom straights.
        /// </summary>
        private void ElimiateUnnecessaryCustomSegments(AssetChainPolyline assetChain)
        {
            if (!ChainingStyle.UseStraightTurn)
                return; // No need for the rest in this method if it's an arc turn piping style
            int segmentsCount = assetChain.ChainSegments.Count;
            for (int i = 0; i < segmentsCount; i++)
            {
                StraightTurnSegment straightTurnSegment = assetChain.ChainSegments[i] as StraightTurnSegment;
                if (straightTurnSegment != null)
                {
                    // Previously processed chain segment
                    int previewChainIndex = i - 1;
                    // Resolve the next chain segment index (accounting for the case when the next
                    // chain segment is the first chain segment in a continuous asset chain.)
                    int nextChainIndex = -1;
                    // In an open chain, the last mitre has no next neighbour.
                    if (i == segmentsCount - 1)
                    {
                        // End of the chain, if its a closed chain then it next index is the first one
                        if (assetChain.Closed)
                            nextChainIndex = 0;
                    }
                    else
                    {
                        nextChainIndex = i + 1;
                    }

                    // Determine the neighbor chain segment types
                    StraightSegment previewStraightSegment = assetChain.ChainSegments[previewChainIndex] as StraightSegment;
                    StraightSegment nextStraightSegment = nextChainIndex == -1 ? null : assetChain.ChainSegments[nextChainIndex] as StraightSegment;

                    int reducedSegmentsCount = 0;
                    if (straightTurnSegment.IsStandard)
                    {
                        // If a neighbour is not a straight, the casts give null, and only the
                        // IsStandard flags decide here.
                        if (nextChainIndex == -1 || assetChain.ChainSegments[previewChainIndex].IsStandard ||
                            assetChain.ChainSegments[nextChainIndex].IsStandard)
                        {
                            // A neighbor is standard, leave this standard straight turn as it is
                            continue;
                        }
                        if (previewStraightSegment != null)
                        {
                            MergeStraightTurnWithPreviousStraightSegment(ref straightTurnSegment, previewStraightSegment);
                            assetChain.ChainSegments.Remove(previewStraightSegment);
                            reducedSegmentsCount++;
                            // Removing the previous entry shifts the mitre down to i-1. Lowering i
                            // keeps the loop on the element after it.
                            i--;
                        }
                        if (nextStraightSegment != null)
                        {
                            MergeStraightTurnWithNextStraightSegment(ref straightTurnSegment, nextStraightSegment);
                            assetChain.ChainSegments.Remove(nextStraightSegment);
                            reducedSegmentsCount++;
                        }
                    }
                    else
                    {
                        // In this case it's a custom straight-turn. If the neighbor chain segments are custom then
                        // merge them with the custom straight-turn

                        if (previewStraightSegment != null && !previewStraightSegment.IsStandard)
                        {
                            MergeStraightTurnWithPreviousStraightSegment(ref straightTurnSegment, previewStraightSegment);
                            assetChain.ChainSegments.Remove(previewStraightSegment);
                            reducedSegmentsCount++;
                            i--;
                        }
                        if (nextStraightSegment != null && !nextStraightSegment.IsStandard)
                        {
                            MergeStraightTurnWithNextStraightSegment(ref straightTurnSegment, nextStraightSegment);
                            assetChain.ChainSegments.Remove(nextStraightSegment);
                            reducedSegmentsCount++;
                        }
                    }
                    // The bound shrinks by the number removed, so the loop never reads past the
                    // list.
                    segmentsCount = segmentsCount - reducedSegmentsCount;
                }
            }
        }

        /// <summary>
        /// Redistributes the length from preview custom straight segment to the standard straight turn.
        /// The straight segment is assumed as the preview segment, meaning its end is touchingy the straight turn's start.
        /// </summary>
        private void MergeStraightTurnWithPreviousStraightSegment(ref StraightTurnSegment straightTurnSegment, StraightSegment previewStraightSegment)
        {
            straightTurnSegment.StartConnectorDirection = previewStraightSegment.StartConnectorDirection;
            straightTurnSegment.StartConnectorLocation = previewStraightSegment.StartConnectorLocation;
            // The leg grows by the absorbed length, so the mitre now spans the whole run.
            straightTurnSegment.Length1 += previewStraightSegment.Length;
            straightTurnSegment.IsStandard = false;
        }

        /// <summary>
        /// Redistributes the length from next custom straight segment to the standard straight turn.
        /// The straight segment is assumed as the next segment, meaning its start is touchingy the straight turn's end.
        /// </summary>
        private void MergeStraightTurnWithNextStraightSegment(ref StraightTurnSegment straightTurnSegment, StraightSegment nextStraightSegment)
        {
            straightTurnSegment.EndConnectorDirection = nextStraightSegment.EndConnectorDirection;
            straightTurnSegment.EndConnectorLocation = nextStraightSegment.EndConnectorLocation;
            straightTurnSegment.Length2 += nextStraightSegment.Length;
            straightTurnSegment.IsStandard = false;
        }
        
        #endregion
    }
}
