/*
 * Takes a step feature, a tool list and a board thickness, like the pocket generator. Its
 * GenerateOperations returns an empty list and records a warning rather than producing operations.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using lornenor.FeatureEngine;
using lornenor.Utilities;
using lornenor.ToolDataModels;

namespace lornenor.FabToolPathGenerator
{
    public class FabStepGenerator
    {
        private StepFeature feature;
        private List<ToolDefinition> tools;
        private double thickness;

        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        public FabStepGenerator(StepFeature feature, List<ToolDefinition> tools, double thickness)
        {
            this.feature = feature;
            this.tools = tools;
            this.thickness = thickness;
        }

        /// <summary>
        /// Generate fabrication operations for this step.
        /// No operations are generated for steps.
        /// </summary>
        public List<DataModels.FabOperation> GenerateOperations()
        {
            // Each call adds the warning again, so two calls leave two identical entries in
            // warningMessages.
            warningMessages.Add("Step feature fab generation is not yet implemented.");
            return new List<DataModels.FabOperation>();
        }
    }
}
