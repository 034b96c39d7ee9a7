/*
 * Takes a boss feature, a tool list and a thickness, and produces fabrication operations through
 * GenerateOperations, which records a warning in warningMessages and returns no operations;
 * callers read the message lists after that call.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.FeatureEngine;
using lornenor.DataModels;
using lornenor.Utilities;
using lornenor.ToolDataModels;

namespace lornenor.FabToolPathGenerator
{
    /// <summary>
    /// Generates fabrication operations for a Boss feature.
    /// Stub — not yet implemented.
    /// </summary>
    public class FabBossGenerator
    {
        // inputs
        private BossFeature feature;
        private List<ToolDefinition> tools;
        private double thickness;

        // outputs
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        public FabBossGenerator(
            BossFeature feature,
            List<ToolDefinition> tools,
            double thickness)
        {
            this.feature = feature;
            this.tools = tools;
            this.thickness = thickness;
        }

        /// <summary>
        /// Each call appends the same warning again, so two calls leave two entries; errorMessages
        /// is never filled.
        /// </summary>
        public List<FabOperation> GenerateOperations()
        {
            warningMessages.Add("Boss feature fab generation is not yet implemented.");
            // Returns a new empty list each time, so merging it with other generators' results
            // adds nothing.
            return new List<FabOperation>();
        }
    }
}
