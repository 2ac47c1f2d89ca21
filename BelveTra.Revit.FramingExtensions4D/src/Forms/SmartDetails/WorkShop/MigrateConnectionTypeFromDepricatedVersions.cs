/*
 * Rewrites smart-detail connection settings saved in older forms into the current combination of
 * ConnectionType and ConnectionDirection, in place. The Migrate overloads narrow step by step from
 * a holder of configurations down to one ConnTypeSettings. Along the way they carry the
 * configuration's category, so LT-join types can be chosen per host. Each configuration is then
 * also passed to ReverseBeamTopByProjectMigrator.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public partial class MigrateConnectionTypeFromDepricatedVersions
    {
        /// <summary>
        /// Bound once per migrator instance to a new ReverseBeamTopByProjectMigrator. It runs after
        /// a configuration's rules are migrated, so it sees their new LT-join types.
        /// </summary>
        private readonly Action<SmartDetailsConfiguration> _additionalMigrater = new ReverseBeamTopByProjectMigrator().Migrate;

        private MigrateConnectionTypeFromDepricatedVersions()
        {
        }

        /// <summary>
        /// The constructor is private, so this factory is the only way to get an instance; each
        /// call returns a new one with its own reverse-beam migrator.
        /// </summary>
        public static MigrateConnectionTypeFromDepricatedVersions GetMigrator()
        {
            return new MigrateConnectionTypeFromDepricatedVersions();
        }

        public void Migrate(IEInfo configuration)
        {
            // Hands the info's Rule to the matching single-argument overload; a null info passes
            // null on.
            Migrate(configuration?.Rule);
        }

        public void Migrate(IHInfo configuration)
        {
            // A null holder is skipped; otherwise each configuration it returns goes through the
            // configuration overload.
            configuration?.GetAllSmartDetailConfigurations().ForEach(Migrate);
        }

        public void Migrate(SmartDetailsConfiguration configuration)
        {
            // The host category is resolved from the configuration's ElementCategory for every
            // rule. A null configuration skips the rules but still reaches the reverse-beam step,
            // which makes no change for null.
            configuration?.GetAllConfigRules().ForEach(rule => Migrate(rule, SmartDetailSupportedCategories.GetBuiltInCategoryFromName(configuration.ElementCategory)));
            _additionalMigrater(configuration);
        }

        public void Migrate(SDRule rule, BuiltInCategory bicOfConfiguration)
        {
            Migrate(rule?.ConnTypeSettings, bicOfConfiguration);
        }

        public void Migrate(ConnTypeSettings connectionSettings, BuiltInCategory bicOfConfiguration)
        {
            if (connectionSettings != null)
            {
                // Runs first, so LT directions get their type from the host category; a category
                // with no LT-join type keeps its old ConnectionType.
                if (connectionSettings.ConnectionDirection.IsAnyLTConnection())
                {
                    var conType = ConnectionTypeExtensions.GetLtJoinFromCategory(bicOfConfiguration);
                    if (conType.HasValue)
                    {
                        connectionSettings.ConnectionType = conType.Value;
                    }
                }

                // The four blocks below turn each intersection-point-based direction into a plain
                // side and set the matching type. Each block changes the direction before the next
                // test, so a value is handled once: LeftByIntersectionPointBasedOwnHosted becomes
                // Left with HorizontalOwnNestedConnections, and the later horizontal test sees
                // Left and leaves the type alone.
                if (connectionSettings.ConnectionDirection.IsConnectedByIntersectionPointBasedOwnHostedHorizontal())
                {
                    connectionSettings.ConnectionType = ConnectionType.HorizontalOwnNestedConnections;
                    if (connectionSettings.ConnectionDirection == ConnectionDirection.LeftByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Left;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.RightByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Right;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.LeftAndRightByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.LeftAndRight;
                    }
                }

                if (connectionSettings.ConnectionDirection.IsConnectedByIntersectionPointBasedOwnHostedVertical())
                {
                    connectionSettings.ConnectionType = ConnectionType.VerticalOwnNestedConnections;
                    if (connectionSettings.ConnectionDirection == ConnectionDirection.BottomByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Bottom;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.TopByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Top;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.TopAndBottomByIntersectionPointBasedOwnHosted)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.TopAndBottom;
                    }
                }

                if (connectionSettings.ConnectionDirection.IsConnectedByIntersectionPointBasedHorizontal())
                {
                    connectionSettings.ConnectionType = ConnectionType.HorizontalConnections;
                    if (connectionSettings.ConnectionDirection == ConnectionDirection.LeftByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Left;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.RightByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Right;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.LeftAndRightByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.LeftAndRight;
                    }
                }

                if (connectionSettings.ConnectionDirection.IsConnectedByIntersectionPointBasedVertical())
                {
                    connectionSettings.ConnectionType = ConnectionType.VerticalConnections;
                    if (connectionSettings.ConnectionDirection == ConnectionDirection.TopByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Top;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.BottomByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.Bottom;
                    }

                    if (connectionSettings.ConnectionDirection == ConnectionDirection.TopAndBottomByIntersectionPointBased)
                    {
                        connectionSettings.ConnectionDirection = ConnectionDirection.TopAndBottom;
                    }
                }

                // A Perimeter direction keeps its value; only its type changes.
                if (connectionSettings.ConnectionDirection == ConnectionDirection.Perimeter)
                {
                    connectionSettings.ConnectionType = ConnectionType.FloorPerimeter;
                }

                // Runs after the direction steps, so a Faces setting ends as TopAndBottomFaces
                // whatever type was set above. ConnectToCategory becomes StructuralFraming, so
                // this step does not fire again on a later pass.
                if (connectionSettings.ConnectToCategory == ConnectToCategory.Faces)
                {
                    connectionSettings.ConnectionType = ConnectionType.TopAndBottomFaces;
                    connectionSettings.ConnectToCategory = ConnectToCategory.StructuralFraming;
                }

                // Runs last, so own-nested types set above or already stored get a direction that
                // fits them.
                IfOwnNestedLocToTopBottomLeftRight(connectionSettings);
            }
        }

        /// <summary>
        /// An own-nested connection keeps only plain sides: a vertical one top and bottom, a
        /// horizontal one left and right.
        /// </summary>
        public static void IfOwnNestedLocToTopBottomLeftRight(ConnTypeSettings connectionSettings)
        {
            // Example: VerticalOwnNestedConnections with Left is reset to TopAndBottom, but with
            // Bottom it is kept, since IsTopBottomFull accepts Top, Bottom and TopAndBottom.
            if (connectionSettings.ConnectionType == ConnectionType.VerticalOwnNestedConnections && !connectionSettings.ConnectionDirection.IsTopBottomFull())
            {
                connectionSettings.ConnectionDirection = ConnectionDirection.TopAndBottom;
            }

            // Likewise, HorizontalOwnNestedConnections with Top becomes LeftAndRight, while Left,
            // Right and LeftAndRight are kept.
            if (connectionSettings.ConnectionType == ConnectionType.HorizontalOwnNestedConnections && !connectionSettings.ConnectionDirection.IsLeftRightFull())
            {
                connectionSettings.ConnectionDirection = ConnectionDirection.LeftAndRight;
            }
        }
    }
}
