/*
 * Keeps lightweight chaining styles in order. It finds a style's straight and turn segments in
 * ChainSegments and looks up their families through FactoryCore's asset data sources. It also
 * builds empty styles and families, and keeps each segment's SegmentParameters and
 * FamilyParameters paired by expression. A segment parameter named N pairs with a family parameter
 * whose Expression is "Segment.N". A family parameter named M pairs back with a segment parameter
 * whose Expression is "Model.M". ResetSegmentForStyle zeroes a new segment, resets its connectors
 * and then its parameters, and swaps it into the style. ConvertToLightWeightModel copies a
 * full-model style into this model, and ClearInvalidParameters repairs mismatched parameter pairs.
 */
namespace WelmeRen.Core.AssetChaining.Util
{
    using WelmeRen.Core.AssetChaining.Lightweight;
    using WelmeRen.Core.AssetService.Objects;
    using WelmeRen.Core.Data.FactoryDataModel;
    using WelmeRen.Core.Main;
    using WelmeRen.Core.Utilities;
    using WelmeRen.Utils.AssetChaining;
    using WelmeRen.Web.Storage.CaaS;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Contains the extension method to operate lightweight models
    /// </summary>
    public static class LightWeightModelExtension
    {
        /// <summary>
        /// Gets the straight segment from style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static StraightSegment GetStraightSegmentFromStyle(this ChainingStyle inputStyle)
        {
            // A null style, a null segment list or an empty one all give null.
            if (inputStyle == null ||
                inputStyle.ChainSegments == null ||
                inputStyle.ChainSegments.Count <= 0)
            {
                return null;
            }

            // Returns the first StraightSegment in list order and ignores any later ones, so
            // UpdateStraightSegmentForStyle removes only that first one before adding its
            // replacement.
            foreach (var item in inputStyle.ChainSegments)
            {
                if (item is StraightSegment)
                {
                    return item as StraightSegment;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the turn segments from style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static TurnSegment GetTurnSegmentFromStyle(this ChainingStyle inputStyle)
        {
            if (inputStyle == null ||
                inputStyle.ChainSegments == null ||
                inputStyle.ChainSegments.Count <= 0)
            {
                return null;
            }

            // A style normally holds two turn segments, one added by UpdateTurnSegmentsForStyle
            // and its counterpart. That method adds the given segment before the counterpart, so
            // this lookup returns the given segment rather than the counterpart.
            foreach (var item in inputStyle.ChainSegments)
            {
                if (item is TurnSegment)
                {
                    return item as TurnSegment;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the turn segments from style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static TurnSegment[] GetTurnSegmentsFromStyle(this ChainingStyle inputStyle)
        {
            // Never returns null: an empty array comes back for a null or empty style, so callers
            // can iterate the result directly.
            var result = new List<TurnSegment>();
            if (inputStyle == null ||
                inputStyle.ChainSegments == null ||
                inputStyle.ChainSegments.Count <= 0)
            {
                return result.ToArray();
            }

            foreach (var item in inputStyle.ChainSegments)
            {
                // The type test also matches types derived from TurnSegment, such as the arc and
                // straight turn segments handled below, so every kind of turn is collected in list
                // order.
                if (item is TurnSegment)
                {
                    result.Add(item as TurnSegment);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the family from segment.
        /// </summary>
        /// <param name="inputSegment">The input segment.</param>
        /// <returns></returns>
        public static Family GetFamilyFromSegment(this ChainSegment inputSegment)
        {
            // A null or empty FamilyId returns null before any lookup, so a blank id never reaches
            // the data source.
            if (inputSegment == null ||
                string.IsNullOrEmpty(inputSegment.FamilyId))
            {
                return null;
            }

            // The family is resolved by id through the shared FactoryCore asset data service
            // rather than being stored on the segment.
            return FactoryCore.AssetDataService.AssetDataSources.GetFamilyById(inputSegment.FamilyId);
        }

        /// <summary>
        /// Gets the straight family from style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static Family GetStraightFamilyFromStyle(this ChainingStyle inputStyle)
        {
            if (inputStyle == null)
            {
                return null;
            }

            // The helper also handles a null style; the check above only returns earlier.
            var straightSegment = GetStraightSegmentFromStyle(inputStyle);
            if (straightSegment == null)
            {
                return null;
            }

            return GetFamilyFromSegment(straightSegment);
        }

        /// <summary>
        /// Gets the turn family from style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static Family[] GetTurnFamiliesFromStyle(this ChainingStyle inputStyle)
        {
            var result = new List<Family>();
            if (inputStyle == null)
            {
                return result.ToArray();
            }

            var turnSegments = GetTurnSegmentsFromStyle(inputStyle);
            if (turnSegments == null ||
                turnSegments.Count() <= 0)
            {
                return result.ToArray();
            }

            // One lookup is made per turn segment, in list order. A segment and its generated
            // counterpart carry the same FamilyId, so the same id is looked up twice and both
            // results are kept. Lookups that return null are left out.
            foreach (var item in turnSegments)
            {
                var family = GetFamilyFromSegment(item);
                if (family != null)
                {
                    result.Add(family);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reset the segment and generate new one
        /// </summary>
        /// <param name="inputStyle"></param>
        public static void ResetSegmentForStyle<TSegment>(this ChainingStyle inputStyle) where TSegment : ChainSegment
        {
            // Activator.CreateInstance<TSegment> needs a public parameterless constructor on
            // TSegment, otherwise it throws at run time.
            var segment = Activator.CreateInstance<TSegment>();
            segment.Width = 0;
            segment.Height = 0;

            // Only straight segments and turn segments are handled. A segment of any other type is
            // created, zeroed and then dropped without the style being touched.
            var straightSegment = segment as StraightSegment;
            if (straightSegment != null)
            {
                straightSegment.Length = 0;

                // Setup two connector automatically.
                straightSegment.ResetSegmentConnectors();

                // Rebuilds the parameter lists from the segment's ParameterValueExpressions keys,
                // giving one segment parameter and one matching family parameter per key.
                straightSegment.ResetSegmentParameters();

                // Replaces the style's straight segment. inputStyle and its ChainSegments must not
                // be null here, because they are used without a check.
                inputStyle.UpdateStraightSegmentForStyle(straightSegment);
            }

            var turnSegment = segment as TurnSegment;
            if (turnSegment != null)
            {
                turnSegment.Angle = 0;
                // A freshly reset turn always starts clockwise, so its counterpart in
                // UpdateTurnSegmentsForStyle gets "false".
                turnSegment.ClockWiseText = CLOCKWISE_TRUE;

                var arcTurnSegment = turnSegment as ArcTurnSegment;
                if (arcTurnSegment != null)
                {
                    arcTurnSegment.Radius = 0;

                    // This test sits inside the arc branch, so the two extends are zeroed only for
                    // segments that are also ArcTurnSegment.
                    var extendedArcSegment = turnSegment as ExtendedArcTurnSegment;
                    if (extendedArcSegment != null)
                    {
                        extendedArcSegment.Extend1 = 0;
                        extendedArcSegment.Extend2 = 0;
                    }
                }

                var straightTurnSegment = turnSegment as StraightTurnSegment;
                if (straightTurnSegment != null)
                {
                    straightTurnSegment.Length1 = 0;
                    straightTurnSegment.Length2 = 0;
                }

                // Setup two connector automatically.
                turnSegment.ResetSegmentConnectors();

                turnSegment.ResetSegmentParameters();

                // Removes every existing turn segment and adds this one plus a generated
                // counterpart, so after a reset the style holds exactly two turn segments.
                inputStyle.UpdateTurnSegmentsForStyle(turnSegment);
            }
        }

        /// <summary>
        /// Updates the straight segment for style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <param name="lwStraightSegment">The lw straight segment.</param>
        public static void UpdateStraightSegmentForStyle(this ChainingStyle inputStyle, StraightSegment lwStraightSegment)
        {
            // The replacement is appended at the end of the list, so the straight segment's
            // position among the other segments can change.
            var orgStraightSegment = inputStyle.GetStraightSegmentFromStyle();
            if (orgStraightSegment != null)
            {
                inputStyle.ChainSegments.Remove(orgStraightSegment);
            }

            inputStyle.ChainSegments.Add(lwStraightSegment);
        }

        /// <summary>
        /// Updates the turn segments for style.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <param name="lwTurnSegment">The lw turn segment.</param>
        public static void UpdateTurnSegmentsForStyle(this ChainingStyle inputStyle, TurnSegment lwTurnSegment)
        {
            // All turn segments are removed, whatever their type. For example, setting an
            // ArcTurnSegment also removes a StraightTurnSegment pair.
            var orgTurnSegments = inputStyle.GetTurnSegmentsFromStyle();
            if (orgTurnSegments != null && orgTurnSegments.Count() > 0)
            {
                foreach (var item in orgTurnSegments)
                {
                    inputStyle.ChainSegments.Remove(item);
                }
            }

            // Generate the counter part segment.
            var counterSegment = lwTurnSegment.AutoGenerateCounterpartTurnSegment();
            // This is an exact, case-sensitive string comparison. "true" gives "false", while
            // "false", null or "True" all give "true".
            counterSegment.ClockWiseText = lwTurnSegment.ClockWiseText == CLOCKWISE_TRUE ?
                                            CLOCKWISE_FALSE : CLOCKWISE_TRUE;
            // The counterpart shares the original's family, which is why GetTurnFamiliesFromStyle
            // can yield the same family twice.
            counterSegment.FamilyId = lwTurnSegment.FamilyId;

            // The original is added before its counterpart, which is the order
            // GetTurnSegmentFromStyle relies on to return the original.
            inputStyle.ChainSegments.Add(lwTurnSegment);
            inputStyle.ChainSegments.Add(counterSegment);
        }

        /// <summary>
        /// Generates the empty asset chain style.
        /// </summary>
        /// <returns></returns>
        public static ChainingStyle GenerateEmptyAssetChainStyle()
        {
            // The new style has an empty name. The two resets then give it one zeroed straight
            // segment and two zeroed arc turn segments (the original and its anticlockwise
            // counterpart).
            var chainingStyle = new ChainingStyle()
            {
                Name = string.Empty,
            };

            // Each reset replaces only segments of its own kind, so the order of these two calls
            // only affects list order: the straight segment comes first.
            chainingStyle.ResetSegmentForStyle<StraightSegment>();
            chainingStyle.ResetSegmentForStyle<ArcTurnSegment>();

            return chainingStyle;
        }

        /// <summary>
        /// Generates the empty asset chain family.
        /// </summary>
        /// <returns></returns>
        public static Family GenerateEmptyAssetChainFamily()
        {
            var newFamily = new Family();

            // A fresh Guid per family. The file names below are built from it, for example
            // "<guid>.png" for the thumbnail and "<guid>.assetchaining" for the component.
            newFamily.Id = Guid.NewGuid();
            newFamily.Name = string.Empty;
            newFamily.DisplayName = string.Empty;
            newFamily.NumericFlags = 2;
            newFamily.Unit = UnitType.MilliMeter;

            // Setup the file
            newFamily.Thumbnail = newFamily.Id.ToString() + Ext_Thumbnail;
            newFamily.Component = newFamily.Id.ToString() + EXT_ASSETCHAINING;

            // Stamps the family with the current CaaS version in its property-string form.
            newFamily.ConsumableByVersion = CaasConstants.CurrentCaasVersion.ToPropertyString();

            // setup the property group.
            var summaryGroup = newFamily.InstanceProperties.SummaryPropertiesGroup(true);
            // Adds one empty, string-typed summary property for each SummaryProperty enum value,
            // named after the enum member.
            foreach (var item in Enum.GetValues(typeof(SummaryProperty)))
            {
                summaryGroup.AddProperty(item.ToString(), string.Empty, string.Empty, PropertyDataType.String);
            }

            return newFamily;
        }

        /// <summary>
        /// Resets the segment parameters.
        /// </summary>
        /// <param name="inputSegment">The input segment.</param>
        public static void ResetSegmentParameters(this ChainSegment inputSegment)
        {
            // Both lists are cleared first, so any earlier expressions and family mappings on the
            // segment are lost. Each list is then rebuilt with one entry per
            // ParameterValueExpressions key.
            inputSegment.SegmentParameters.Clear();
            inputSegment.FamilyParameters.Clear();
            foreach (var item in inputSegment.ParameterValueExpressions.Keys)
            {
                // Replace strips every occurrence of "Segment.", not only a leading one. For
                // example, the key "Segment.Length" becomes "Length" with unit Cm. Only a name
                // exactly equal to "Angle" gets Deg.
                var parameterName = item.Replace(SEGMENT_PARAMETER_LEADING, string.Empty);
                var unitName = UnitsType.Cm.ToString();
                if (parameterName == ANGLE_PARAMETER_NAME)
                {
                    unitName = UnitsType.Deg.ToString();
                }

                // Update the segment parameters
                var newParameter = new Parameter();
                newParameter.Name = parameterName;
                newParameter.UnitTypeName = unitName;
                newParameter.MinExpression = string.Empty;
                newParameter.Expression = string.Empty;
                // The new parameter has an empty Expression. The family parameter created next has
                // an empty Name and the Expression "Segment.<name>", for example "Segment.Length",
                // and CreateFamilyParameter adds it only if no family parameter already carries
                // that expression.
                inputSegment.SegmentParameters.Add(newParameter);

                // Update corresponding family parameters
                inputSegment.CreateFamilyParameter(newParameter);
            }
        }

        /// <summary>
        /// Resets the segment connectors.
        /// </summary>
        /// <param name="inputSegment">The input segment.</param>
        public static void ResetSegmentConnectors(this ChainSegment inputSegment)
        {
            // Afterwards the segment has exactly two connectors, start then end, both with an
            // empty FamilyConnector.
            inputSegment.Connectors.Clear();
            inputSegment.Connectors.Add(new StartConnector()
            {
                FamilyConnector = string.Empty
            });
            inputSegment.Connectors.Add(new EndConnector()
            {
                FamilyConnector = string.Empty
            });
        }

        /// <summary>
        /// Converts to light weight model.
        /// </summary>
        /// <param name="inputStyle">The input style.</param>
        /// <returns></returns>
        public static ChainingStyle ConvertToLightWeightModel(this global::WelmeRen.Core.AssetChaining.ChainingStyle inputStyle)
        {
            // The new lightweight style receives only the source's name plus its converted
            // segments.
            var result = new ChainingStyle();
            result.Name = inputStyle.Name;

            CopySegmentsForStyle(inputStyle, result);

            return result;
        }

        /// <summary>
        /// Clears the invalid parameters.
        /// </summary>
        /// <param name="chainingStyle">The chaining style.</param>
        public static void ClearInvalidParameters(this ChainingStyle chainingStyle)
        {
            // Works per segment in two passes. The first adds family parameters that segment
            // parameters lack; the second removes family parameters that no segment parameter
            // points back to.
            if (chainingStyle == null)
            {
                return;
            }

            foreach (var chainSegment in chainingStyle.ChainSegments)
            {
                // Find unused family parameters in the seg parameters.
                foreach (var parameter in chainSegment.SegmentParameters)
                {
                    // A parameter that Utilities.CanBeUnMapped accepts and whose expression is
                    // exactly "0" is skipped, so it needs no family parameter.
                    if (Utilities.CanBeUnMapped(parameter.Name) &&
                        parameter.Expression == "0")
                    {
                        continue;
                    }

                    var isValid = false;
                    // A segment parameter counts as valid when some family parameter has the
                    // Expression "Segment.<name>". For example, Length needs a family parameter
                    // with the Expression "Segment.Length".
                    var targetFamilyParameterExpression = LightWeightModelExtension.GetFamilyParameterExpression(parameter);
                    foreach (var familyParameter in chainSegment.FamilyParameters)
                    {
                        if (familyParameter.Expression == targetFamilyParameterExpression)
                        {
                            isValid = true;
                            break;
                        }
                    }

                    if (!isValid)
                    {
                        // The generated parameter has the right expression but an empty name. The
                        // name and unit are then taken from a family parameter that maps back to
                        // this parameter's expression. For example, if Length has the Expression
                        // "Model.Width", a family parameter named "Width" supplies them. If none
                        // is found, the segment parameter's expression is blanked instead.
                        var newFamilyParameter = GenerateFamilyParameter(parameter);

                        // Check the possible original family parameter name from original data
                        // For the data constraint, the name and the unit type should be used together, but not the expression.
                        // Try to map family parameter with the exactly same expression.
                        var foundFamPara = chainSegment.FindMappedFamilyParameter(parameter);
                        if (foundFamPara != null)
                        {
                            newFamilyParameter.Name = foundFamPara.Name;
                            newFamilyParameter.UnitTypeName = foundFamPara.UnitTypeName;
                        }
                        else
                        {
                            parameter.Expression = string.Empty;
                        }

                        // Adding to FamilyParameters while looping over SegmentParameters leaves
                        // the outer enumeration undisturbed. The parameter added here is checked
                        // again by the second pass.
                        chainSegment.FamilyParameters.Add(newFamilyParameter);
                    }
                }

                // Find unused family parameters in the style.
                for (var i = chainSegment.FamilyParameters.Count - 1; i >= 0; i--)
                {
                    // The loop runs backwards so that RemoveAt does not shift entries not yet
                    // visited. A family parameter with an empty Name maps to "", so it survives
                    // when paired with a segment parameter whose expression was just blanked
                    // above.
                    var isValid = false;
                    var targetSegmentParameterExpression = LightWeightModelExtension.GetSegmentParameterExpression(chainSegment.FamilyParameters[i].Name);
                    foreach (var segParameter in chainSegment.SegmentParameters)
                    {
                        if (segParameter.Expression == targetSegmentParameterExpression)
                        {
                            isValid = true;
                            break;
                        }
                    }

                    if (!isValid)
                    {
                        chainSegment.FamilyParameters.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first family parameter whose name, expanded by
        /// GetSegmentParameterExpression, equals the segment parameter's expression, or null if
        /// there is none.
        /// </summary>
        private static FamilyParameter FindMappedFamilyParameter(this ChainSegment lwSegment, Parameter segmentPara)
        {
            foreach (FamilyParameter item in lwSegment.FamilyParameters)
            {
                var orgExpression = GetSegmentParameterExpression(item.Name);
                if (segmentPara.Expression == orgExpression)
                {
                    return item;
                }
            }

            return null;
        }

        private static void CopySegmentsForStyle(global::WelmeRen.Core.AssetChaining.ChainingStyle inputStyle, ChainingStyle lwStyle)
        {
            // Only straight, arc (plain or extended) and straight turn segments are converted. Any
            // other segment type leaves newSeg null and is skipped.
            foreach (var item in inputStyle.ChainSegments)
            {
                ChainSegment newSeg = null;
                if (item is global::WelmeRen.Core.AssetChaining.StraightSegment)
                {
                    var orgSeg = item as global::WelmeRen.Core.AssetChaining.StraightSegment;
                    newSeg = new StraightSegment()
                    {
                        Length = orgSeg.Length,
                        Width = orgSeg.Width,
                        Height = orgSeg.Height
                    };
                }

                if (item is global::WelmeRen.Core.AssetChaining.ArcTurnSegment)
                {
                    // The extended type is tested first, inside the arc branch, so Extend1 and
                    // Extend2 are kept instead of the segment being copied as a plain arc.
                    if (item is global::WelmeRen.Core.AssetChaining.ExtendedArcTurnSegment)
                    {
                        var orgSeg = item as global::WelmeRen.Core.AssetChaining.ExtendedArcTurnSegment;
                        newSeg = new ExtendedArcTurnSegment()
                        {
                            ClockWiseText = orgSeg.ClockWiseText,
                            Angle = orgSeg.Angle,
                            Extend1 = orgSeg.Extend1,
                            Extend2 = orgSeg.Extend2,
                            Radius = orgSeg.Radius,
                            Width = orgSeg.Width,
                            Height = orgSeg.Height
                        };
                    }
                    else
                    {
                        var orgSeg = item as global::WelmeRen.Core.AssetChaining.ArcTurnSegment;
                        newSeg = new ArcTurnSegment()
                        {
                            ClockWiseText = orgSeg.ClockWiseText,
                            Angle = orgSeg.Angle,
                            Radius = orgSeg.Radius,
                            Width = orgSeg.Width,
                            Height = orgSeg.Height
                        };
                    }
                }

                if (item is global::WelmeRen.Core.AssetChaining.StraightTurnSegment)
                {
                    var orgSeg = item as global::WelmeRen.Core.AssetChaining.StraightTurnSegment;
                    newSeg = new StraightTurnSegment()
                    {
                        ClockWiseText = orgSeg.ClockWiseText,
                        Angle = orgSeg.Angle,
                        Width = orgSeg.Width,
                        Height = orgSeg.Height,
                        Length1 = orgSeg.Length1,
                        Length2 = orgSeg.Length2
                    };
                }

                if (newSeg != null)
                {
                    // The full-model FamilyId is stored in its string form. Connectors are copied
                    // before parameters, and the source must have non-null StartConnector and
                    // EndConnector.
                    newSeg.FamilyId = item.FamilyId.ToString();
                    newSeg.CopyConnectorsForSegment(item);
                    newSeg.CopyParametersForSegment(item);
                    lwStyle.ChainSegments.Add(newSeg);
                }
            }
        }

        private static void CopyConnectorsForSegment(this ChainSegment lwSegment, global::WelmeRen.Core.AssetChaining.ChainSegment segment)
        {
            // Adds a start connector and then an end connector, copying only each FamilyConnector
            // from the source.
            lwSegment.Connectors.Add(new StartConnector()
            {
                FamilyConnector = segment.StartConnector.FamilyConnector,
            });
            lwSegment.Connectors.Add(new EndConnector()
            {
                FamilyConnector = segment.EndConnector.FamilyConnector,
            });
        }

        private static void CopyParametersForSegment(this ChainSegment lwSegment, global::WelmeRen.Core.AssetChaining.ChainSegment segment)
        {
            foreach (var item in segment.SegmentParameters)
            {
                // Segment parameters are copied field by field into new objects, so edits to the
                // lightweight copy do not touch the source parameters.
                lwSegment.SegmentParameters.Add(new Parameter()
                {
                    Default = item.Default,
                    Expression = item.Expression,
                    MaxExpression = item.MaxExpression,
                    MinExpression = item.MinExpression,
                    Name = item.Name,
                    UnitTypeName = item.UnitTypeName
                });
            }

            foreach (var item in segment.FamilyParameters)
            {
                // Family parameters are copied without their limits: MinExpression and
                // MaxExpression are set to null even when the source has values.
                lwSegment.FamilyParameters.Add(new FamilyParameter()
                {
                    Default = item.Default,
                    Expression = item.Expression,
                    MinExpression = null,
                    MaxExpression = null,
                    Name = item.Name,
                    UnitTypeName = item.UnitTypeName
                });
            }
        }

        /// <summary>
        /// Gets the family parameter.
        /// </summary>
        /// <param name="lwSegment">The lw segment.</param>
        /// <param name="segmentParameter">The segment parameter.</param>
        /// <returns></returns>
        public static FamilyParameter GetFamilyParameter(this ChainSegment lwSegment, Parameter segmentParameter)
        {
            // A segment with no family parameters gives null without building an expression.
            if (lwSegment == null ||
                lwSegment.FamilyParameters == null ||
                lwSegment.FamilyParameters.Count <= 0)
            {
                return null;
            }

            // Matching is by expression, not by name: a segment parameter named Length finds the
            // first family parameter whose Expression is "Segment.Length". segmentParameter must
            // not be null, because its Name is read.
            var targetFamilyParameterExpression = LightWeightModelExtension.GetFamilyParameterExpression(segmentParameter);
            return lwSegment.FamilyParameters.FirstOrDefault(o => o.Expression == targetFamilyParameterExpression);
        }

        /// <summary>
        /// Creates the family parameter.
        /// </summary>
        /// <param name="lwSegment">The lw segment.</param>
        /// <param name="segmentParameter">The segment parameter.</param>
        /// <returns></returns>
        public static FamilyParameter CreateFamilyParameter(this ChainSegment lwSegment, Parameter segmentParameter)
        {
            // Null is returned only when the segment or its list is null; otherwise the result is
            // either an existing family parameter or a newly added one.
            if (lwSegment == null ||
                lwSegment.FamilyParameters == null)
            {
                return null;
            }

            // A second call for the same segment parameter returns the existing entry instead of
            // adding a duplicate.
            var result = lwSegment.GetFamilyParameter(segmentParameter);
            if (result != null)
            {
                // Already existed.
                return result;
            }

            result = GenerateFamilyParameter(segmentParameter);
            lwSegment.FamilyParameters.Add(result);
            return result;
        }

        private static FamilyParameter GenerateFamilyParameter(Parameter segmentParameter)
        {
            if (segmentParameter == null)
            {
                return null;
            }

            // The name is left empty for the caller to fill in; ClearInvalidParameters does this
            // when it finds a mapped family parameter.
            var result = new FamilyParameter()
            {
                Name = string.Empty,
                UnitTypeName = segmentParameter.UnitTypeName,
                Expression = LightWeightModelExtension.GetFamilyParameterExpression(segmentParameter),
                MinExpression = null,
                MaxExpression = null,
            };

            return result;
        }

        /// <summary>
        /// Deletes the family parameter in the family segment
        /// </summary>
        /// <param name="lwSegment">The lw segment.</param>
        /// <param name="segmentParameter">The segment parameter.</param>
        /// <returns></returns>
        public static bool DeleteFamilyParameter(this ChainSegment lwSegment, Parameter segmentParameter)
        {
            // True means no matching family parameter remains, including when there was nothing to
            // delete. False comes only from a failed Remove.
            if (lwSegment == null ||
                lwSegment.FamilyParameters == null)
            {
                return true;
            }

            var result = lwSegment.GetFamilyParameter(segmentParameter);
            if (result == null)
            {
                return true;
            }

            return lwSegment.FamilyParameters.Remove(result);
        }

        /// <summary>
        /// Gets the expression from segment parameter.
        /// Family Parameter Expression: Segment.Length/2cm
        /// Segment Parameter Expression: Model.Length/2cm
        /// </summary>
        /// <param name="segmentParameter">The family parameter.</param>
        /// <returns></returns>
        public static string GetFamilyParameterExpression(Parameter segmentParameter)
        {
            // Culture-invariant concatenation: "Length" gives "Segment.Length", and a null name
            // gives "Segment.".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", SEGMENT_PARAMETER_LEADING, segmentParameter.Name);
        }

        /// <summary>
        /// Gets the expression from segment parameter.
        /// Family Parameter Expression: Segment.Length/2cm
        /// Segment Parameter Expression: Model.Length/2cm
        /// </summary>
        /// <param name="parameterName">The parameterName.</param>
        /// <returns></returns>
        public static string GetSegmentParameterExpression(string parameterName)
        {
            // A null or empty name gives an empty string, which matches segment parameters whose
            // expression has been blanked.
            if (string.IsNullOrEmpty(parameterName))
            {
                return string.Empty;
            }

            // The prefix check ignores case, so "model.Width" is returned unchanged while "Width"
            // becomes "Model.Width". This prevents a double prefix.
            if (parameterName.StartsWith(VARIANT_PARAMETER_LEADING, StringComparison.OrdinalIgnoreCase))
            {
                return parameterName;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", VARIANT_PARAMETER_LEADING, parameterName);
        }

        #region Constants

        /// <summary>
        /// The ext_ thumbnail
        /// </summary>
        public const string Ext_Thumbnail = ".png";

        /// <summary>
        /// EXT_DWF
        /// </summary>
        public const string EXT_DWF = ".dwf";

        /// <summary>
        /// The EXT_ASSETCHAINING
        /// </summary>
        public const string EXT_ASSETCHAINING = ".assetchaining";

        /// <summary>
        /// The segment parameter leading
        /// </summary>
        public const string SEGMENT_PARAMETER_LEADING = "Segment.";

        /// <summary>
        /// The variant parameter leading
        /// </summary>
        public const string VARIANT_PARAMETER_LEADING = "Model.";

        /// <summary>
        /// The angle parameter name
        /// </summary>
        public const string ANGLE_PARAMETER_NAME = "Angle";

        /// <summary>
        /// The cloc kwis e_ true
        /// </summary>
        public const string CLOCKWISE_TRUE = "true";

        /// <summary>
        /// The cloc kwis e_ false
        /// </summary>
        public const string CLOCKWISE_FALSE = "false";

        #endregion Constants
    }
}
